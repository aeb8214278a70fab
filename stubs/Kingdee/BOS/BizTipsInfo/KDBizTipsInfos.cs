// Stand-in for the platform's Kingdee.BOS.BizTipsInfo.KDBizTipsInfos: a business tip read from, and written to, an object of the tips form (BOS_BIZTIPS).
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BizTipsInfo
{
    [Serializable]
    public class KDBizTipsInfos : IBizTipsInfos
    {
        public KDBizTipsInfos()
        {
        }

        public KDBizTipsInfos(DynamicObject obj)
        {
            this.Id = Convert.ToString(KDBizTipsInfos.Get(obj, "Id"));
            this.Number = Convert.ToString(KDBizTipsInfos.Get(obj, "Number"));
            this.ExtendType = Convert.ToInt32(KDBizTipsInfos.Get(obj, "ExtendType") ?? 0);
            object modifyDate = KDBizTipsInfos.Get(obj, "ModifyDate");
            this.ModifyDate = modifyDate == null ? DateTime.MinValue : Convert.ToDateTime(modifyDate);
            this.IsUnhit = KDBizTipsInfos.GetBool(obj, "IsUnhit");
            object description = KDBizTipsInfos.Get(obj, "Description");
            this.Description = description == null ? null : description.ToString();
        }

        public string Id { get; set; }

        public string Number { get; set; }

        public int ExtendType { get; set; }

        public DateTime ModifyDate { get; set; }

        public bool IsUnhit { get; set; }

        public bool IsForceUpdate { get; set; }

        public string Description { get; set; }

        public void FillIn(ref DynamicObject obj)
        {
            if (!string.IsNullOrWhiteSpace(this.Id))
            {
                KDBizTipsInfos.Set(obj, "Id", this.Id);
            }
            KDBizTipsInfos.Set(obj, "Number", this.Number);
            KDBizTipsInfos.Set(obj, "ExtendType", this.ExtendType);
            KDBizTipsInfos.Set(obj, "ModifyDate", this.ModifyDate == DateTime.MinValue ? DateTime.Now : this.ModifyDate);
            KDBizTipsInfos.Set(obj, "IsUnhit", this.IsUnhit);
            if (this.Description != null)
            {
                KDBizTipsInfos.Set(obj, "Description", new LocaleValue(this.Description));
            }
        }

        // A property of a tips object by name; null when its type has none.
        internal static object Get(DynamicObject obj, string name)
        {
            if (obj == null || !obj.Contains(name))
            {
                return null;
            }
            object value = obj[name];
            return value is DBNull ? null : value;
        }

        internal static void Set(DynamicObject obj, string name, object value)
        {
            if (obj != null && obj.Contains(name))
            {
                obj[name] = value;
            }
        }

        internal static bool GetBool(DynamicObject obj, string name)
        {
            object value = Get(obj, name);
            return value != null && (value is bool ? (bool)value : Convert.ToString(value) == "1" || string.Equals(Convert.ToString(value), "true", StringComparison.OrdinalIgnoreCase));
        }
    }
}
