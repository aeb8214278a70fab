// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.FuncInterface: a function interface a form may implement (a BOS_FuncInterface record), with its check plug-in.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class FuncInterface
    {
        // Read from the record's Id and MetaCheckClass.
        public FuncInterface(DynamicObject dataEntity)
        {
            this.DataEntity = dataEntity;
            this.Id = Convert.ToInt64(Value(dataEntity, "Id") ?? 0L);
            this.MetaCheckClass = Value(dataEntity, "MetaCheckClass") as string;
        }

        public DynamicObject DataEntity { get; private set; }

        public long Id { get; set; }

        // The class of the plug-in that checks forms implementing the interface.
        public string MetaCheckClass { get; set; }

        public IFuncInterfacePlugIn PlugInInstance { get; set; }

        private static object Value(DynamicObject row, string name)
        {
            return row != null && row.DynamicObjectType.Properties.Contains(name) ? row[name] : null;
        }
    }
}
