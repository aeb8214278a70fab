// Stand-in for the platform's Kingdee.BOS.BusinessEntity.User: a row of T_SEC_USER, its properties named by the table's columns.
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.BusinessEntity
{
    public class User : DynamicObject
    {
        public static readonly DynamicObjectType UserType = CreateUserType();

        public User() : base(UserType)
        {
        }

        public User(DynamicObjectType dt) : base(dt)
        {
        }

        private static DynamicObjectType CreateUserType()
        {
            DynamicObjectType type = new DynamicObjectType("User", null, typeof(User), DataEntityTypeFlag.Class);
            foreach (string column in new[] { "FUserID", "FName", "FDescription", "FPrimaryGroup", "FPassword", "FMEMO", "FISLOCK", "FUNLOCKTIME",
                "FPWDVALIDDATE", "FPWDMODIFYVALIDDATE", "FISSYSTEMGEN", "FLOGINCOUNT", "FERRORCOUNT", "FFORBIDSTATUS", "FPHONE" })
            {
                type.RegisterSimpleProperty(column, typeof(object));
            }
            return type;
        }

        private object Get(string name)
        {
            return Contains(name) ? this[name] : null;
        }

        private static DateTime ToDate(object value)
        {
            return value is DateTime ? (DateTime)value : DateTime.MinValue;
        }

        private static bool ToBool(object value)
        {
            string text = ObjectUtils.GetString(value).Trim();
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public long UserID
        {
            get { return ObjectUtils.Object2Int64(Get("FUserID")); }
            set { this["FUserID"] = value; }
        }

        public string Name
        {
            get { return ObjectUtils.GetString(Get("FName")); }
            set { this["FName"] = value; }
        }

        public string Password
        {
            get { return ObjectUtils.GetString(Get("FPassword")); }
            set { this["FPassword"] = value; }
        }

        // The user's salt is kept in the FMEMO column.
        public string Salt
        {
            get { return ObjectUtils.GetString(Get("FMEMO")); }
            set { this["FMEMO"] = value; }
        }

        public bool IsLock
        {
            get { return ToBool(Get("FISLOCK")); }
            set { this["FISLOCK"] = value ? "1" : "0"; }
        }

        public DateTime UnlockTime
        {
            get { return ToDate(Get("FUNLOCKTIME")); }
            set { this["FUNLOCKTIME"] = value; }
        }

        public DateTime PwdValidDate
        {
            get { return ToDate(Get("FPWDVALIDDATE")); }
            set { this["FPWDVALIDDATE"] = value; }
        }

        public bool IsSystemGen
        {
            get { return ToBool(Get("FISSYSTEMGEN")); }
            set { this["FISSYSTEMGEN"] = value ? "1" : "0"; }
        }

        public int LoginCount
        {
            get { return ObjectUtils.Object2Int(Get("FLOGINCOUNT")); }
            set { this["FLOGINCOUNT"] = value; }
        }

        public int ErrorCount
        {
            get { return ObjectUtils.Object2Int(Get("FERRORCOUNT")); }
            set { this["FERRORCOUNT"] = value; }
        }

        public string Phone
        {
            get { return ObjectUtils.GetString(Get("FPHONE")); }
            set { this["FPHONE"] = value; }
        }
    }
}
