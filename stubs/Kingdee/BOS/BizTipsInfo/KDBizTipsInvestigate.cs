// Stand-in for the platform's Kingdee.BOS.BizTipsInfo.KDBizTipsInvestigate: a user's remark on a business tip, read from and written to an object of BOS_BIZTIPS_INVESTIGATE.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BizTipsInfo
{
    [Serializable]
    public class KDBizTipsInvestigate
    {
        public KDBizTipsInvestigate()
        {
        }

        public KDBizTipsInvestigate(DynamicObject obj)
        {
            this.Id = Convert.ToString(KDBizTipsInfos.Get(obj, "Id"));
            this.BizTipsNumber = Convert.ToString(KDBizTipsInfos.Get(obj, "BizTipsNumber"));
            this.Remark = Convert.ToString(KDBizTipsInfos.Get(obj, "Remark"));
            object modifyDate = KDBizTipsInfos.Get(obj, "ModifyDate");
            this.ModifyDate = modifyDate == null ? DateTime.MinValue : Convert.ToDateTime(modifyDate);
        }

        public string Id { get; set; }

        public string BizTipsNumber { get; set; }

        public string Remark { get; set; }

        public DateTime ModifyDate { get; set; }

        public void FillIn(ref DynamicObject obj)
        {
            if (!string.IsNullOrWhiteSpace(this.Id))
            {
                KDBizTipsInfos.Set(obj, "Id", this.Id);
            }
            KDBizTipsInfos.Set(obj, "BizTipsNumber", this.BizTipsNumber);
            KDBizTipsInfos.Set(obj, "Remark", this.Remark);
            KDBizTipsInfos.Set(obj, "ModifyDate", this.ModifyDate == DateTime.MinValue ? DateTime.Now : this.ModifyDate);
        }
    }
}
