/*
 * Loads every row of T_BAS_TRIGGERACTION as WarnOperationInfo objects, for full initialisation of
 * warning operation data.
 */
using System.Collections.Generic;
using System.Text;
using Kingdee.BOS.Orm;
using System.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.RealTimeWarn;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Reader
{
    public class WarnOperactionReader
    {
        protected Context Context
        {
            get;
            set;
        }

        public WarnOperactionReader(Context ctx)
        {
            this.Context = ctx;
        }

        /// <summary>
        /// 查询所有的预警数据，全量初始化使用
        /// </summary>
        /// <returns></returns>
        public List<WarnOperationInfo> GetAllWarnOperactionList()
        {
            var result = new List<WarnOperationInfo>();

            var strSql = "SELECT FID,FACTIONID,FOPERATIONID FROM T_BAS_TRIGGERACTION";
            var pars = new List<SqlParam>();
            // The parameter list is empty because the query has no filter.
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, strSql, pars))
            {
                while (reader.Read())
                {
                    WarnOperationInfo model = new WarnOperationInfo();
                    // Columns map as follows: FACTIONID to Code, FOPERATIONID to OperationId and
                    // FID to Id, each read as a string.
                    model.Code = DBReaderUtils.GetString(reader, "FACTIONID");
                    model.OperationId = DBReaderUtils.GetString(reader, "FOPERATIONID");
                    model.Id = DBReaderUtils.GetString(reader, "FID");
                    result.Add(model);
                }
            }

            // An empty table gives an empty list, not null.
            return result;
        }
    }
}
