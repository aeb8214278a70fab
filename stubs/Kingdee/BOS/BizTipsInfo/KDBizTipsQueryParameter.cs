// Stand-in for the platform's Kingdee.BOS.BizTipsInfo.KDBizTipsQueryParameter: which business tips are asked for (all, or the hit or unhit ones changed since a date).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BizTipsInfo
{
    [Serializable]
    public class KDBizTipsQueryParameter
    {
        public KDBizTipsQueryParameter(bool isAll, Context ctx)
        {
            this.IsAll = isAll;
            this.QueryLimit = -1;
            this.ModifyDate = DateTime.MinValue;
        }

        public bool IsAll { get; set; }

        public bool NoCache { get; set; }

        // The most rows to read; -1 for all.
        public int QueryLimit { get; set; }

        // 1 asks for the unhit tips, 0 for the others.
        public int UnhitType { get; set; }

        public DateTime ModifyDate { get; set; }

        public string GetFilterClauseWihtKeyDefault(int unhitType)
        {
            return string.Format("FIsUnhit = '{0}'", unhitType);
        }

        // The filter on the tips form's keys, its values added to the parameters.
        public string GetFilterClauseWihtKey(ref List<SqlParam> sqlParams)
        {
            sqlParams.Add(new SqlParam("@UnhitType", KDDbType.AnsiString, this.UnhitType.ToString()));
            string filter = "FIsUnhit = @UnhitType";
            if (this.ModifyDate != DateTime.MinValue)
            {
                sqlParams.Add(new SqlParam("@ModifyDate", KDDbType.DateTime, this.ModifyDate));
                filter += " AND FModifyDate > @ModifyDate";
            }
            return filter;
        }
    }
}
