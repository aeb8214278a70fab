// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertPolicy<T>: the runtime side of a conversion policy; each stage hook adds its logical units.
using System;
using Kingdee.BOS.Core.BusinessPolicyModel;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    public abstract class ConvertPolicy<T> : IBusinessPolicy where T : ConvertPolicyElement
    {
        protected ConvertPolicy(T configuration)
        {
            this.Configuration = configuration;
        }

        public T Configuration { get; private set; }

        public LogicalUnitCollection GetLogicalUnits(string stage)
        {
            LogicalUnitCollection units = new LogicalUnitCollection();
            switch (stage)
            {
                case "Creating":
                    this.OnCreating(units);
                    break;
                case "BeforeDraw":
                    this.OnBeforeDraw(units);
                    break;
                case "Drawing":
                    this.OnDrawing(units);
                    break;
                default:
                    throw new ArgumentException("Unknown conversion stage: " + stage, "stage");
            }
            return units;
        }

        protected virtual void OnCreating(LogicalUnitCollection units)
        {
        }

        protected virtual void OnBeforeDraw(LogicalUnitCollection units)
        {
        }

        protected virtual void OnDrawing(LogicalUnitCollection units)
        {
        }

        protected TUnit CreateLogicalUnit<TUnit>() where TUnit : ConvertLogicalUnit<T>, new()
        {
            TUnit unit = new TUnit();
            unit.Configuration = this.Configuration;
            return unit;
        }
    }
}
