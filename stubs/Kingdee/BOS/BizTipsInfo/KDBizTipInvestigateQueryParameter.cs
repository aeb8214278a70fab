// Stand-in for the platform's Kingdee.BOS.BizTipsInfo.KDBizTipInvestigateQueryParameter: which remarks on business tips are asked for (those changed since a date).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BizTipsInfo
{
    [Serializable]
    public class KDBizTipInvestigateQueryParameter
    {
        public KDBizTipInvestigateQueryParameter()
        {
            this.QueryLimit = -1;
            this.ModifyDate = DateTime.MinValue;
        }

        // The most rows to read; -1 for all.
        public int QueryLimit { get; set; }

        public DateTime ModifyDate { get; set; }

        public string GetFilterClauseWihtKey(ref List<SqlParam> sqlParams)
        {
            if (this.ModifyDate == DateTime.MinValue)
            {
                return string.Empty;
            }
            sqlParams.Add(new SqlParam("@ModifyDate", KDDbType.DateTime, this.ModifyDate));
            return "FModifyDate > @ModifyDate";
        }
    }
}
