// Stand-in for the platform's Kingdee.BOS.Core.Bill.BillCustomLayout: a bill layout scheme (form BOS_BillFormParameter) read and written by property name.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill
{
    public class BillCustomLayout : DynamicObject
    {
        // A copy of the layout's values, keeping whether it came from the database.
        public BillCustomLayout(DynamicObject dataEntity)
            : base(dataEntity.DynamicObjectType)
        {
            foreach (var property in dataEntity.DynamicObjectType.Properties)
            {
                this[property] = dataEntity[property];
            }
            this.DataEntityState.FromDatabase = dataEntity.DataEntityState.FromDatabase;
        }

        public string Id
        {
            get { return Convert.ToString(this["Id"]); }
            set { this["Id"] = value; }
        }

        public string FormId
        {
            get { return Convert.ToString(this["FormId"]); }
            set { this["FormId"] = value; }
        }

        public string BillTypeId
        {
            get { return Convert.ToString(this["BillTypeId"]); }
            set { this["BillTypeId"] = value; }
        }

        public long UserId_Id
        {
            get { return Convert.ToInt64(this["UserId_Id"] ?? 0L); }
            set { this["UserId_Id"] = value; }
        }

        public LocaleValue Name
        {
            get { return this["Name"] as LocaleValue; }
            set { this["Name"] = value; }
        }

        public string Parameters
        {
            get { return Convert.ToString(this["Parameters"]); }
            set { this["Parameters"] = value; }
        }

        public bool IsDefault
        {
            get { return GetBool("IsDefault"); }
            set { this["IsDefault"] = value; }
        }

        public bool IsShare
        {
            get { return GetBool("IsShare"); }
            set { this["IsShare"] = value; }
        }

        public bool IsApplyAllType
        {
            get { return GetBool("IsApplyAllType"); }
            set { this["IsApplyAllType"] = value; }
        }

        private bool GetBool(string name)
        {
            object value = this[name];
            if (value is bool)
            {
                return (bool)value;
            }
            string text = Convert.ToString(value);
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
