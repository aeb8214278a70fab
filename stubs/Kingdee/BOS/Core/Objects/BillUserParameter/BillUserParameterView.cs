// Stand-in for the platform's Kingdee.BOS.Core.Objects.BillUserParameter.BillUserParameterView: a bill's user parameters, read from their data object.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Objects.BillUserParameter
{
    public class BillUserParameterView : DynamicObjectView
    {
        public BillUserParameterView(DynamicObject dataEntity)
            : base(dataEntity)
        {
        }

        // Whether the layout is saved as the user leaves it.
        public bool FAutoSaveLayout
        {
            get { return this.GetBool("FAutoSaveLayout"); }
        }

        // Whether a layout is kept for each view.
        public bool FCustLayoutByView
        {
            get { return this.GetBool("FCustLayoutByView"); }
        }

        // A parameter the object's form does not hold counts as off.
        private bool GetBool(string name)
        {
            if (this.DataEntity == null || !this.DataEntity.DynamicObjectType.Properties.ContainsKey(name))
            {
                return false;
            }
            return Convert.ToBoolean(this.DataEntity[name]);
        }
    }
}
