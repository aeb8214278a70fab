// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FlexType: a flex (auxiliary property) type, a view over a row read from T_BAS_FLEX.
using System;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    public class FlexType : DynamicObjectView
    {
        public enum Format
        {
            Unknow = 0,
            DropDownMenu = 1
        }

        public FlexType(DynamicObject dataEntity)
            : base(dataEntity)
        {
        }

        public string Id
        {
            get { return Convert.ToString(this.Get("FID")); }
        }

        public string FormId
        {
            get { return Convert.ToString(this.Get("FFORMID")); }
        }

        public string Separator
        {
            get { return Convert.ToString(this.Get("FSEPARATOR")); }
        }

        public Format DisplayFormat
        {
            get
            {
                object value = this.Get("FDISPLAYFORMAT");
                return value == null || value is DBNull ? Format.Unknow : (Format)Convert.ToInt32(value);
            }
        }

        // A column of the row, its name compared without case (the database may fold it).
        private object Get(string column)
        {
            DynamicProperty property = this.DataEntity.DynamicObjectType.Properties.FirstOrDefault(p => string.Equals(p.Name, column, StringComparison.OrdinalIgnoreCase));
            return property == null ? null : property.GetValue(this.DataEntity);
        }

        public static explicit operator FlexType(DynamicObject dataEntity)
        {
            return dataEntity == null ? null : new FlexType(dataEntity);
        }
    }
}
