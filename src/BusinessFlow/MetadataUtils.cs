/*
 * Static checks that tell whether a business flow definition or a writeback rule is already
 * stored, each using one parameterized count query.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Serialization;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm;
using System.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.BusinessFlow.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Log;
using Kingdee.BOS;
using Kingdee.BOS.Resource;
namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 流程元数据工具类
    /// </summary>
    internal class MetadataUtils
    {
        /// <summary>
        /// 根据ID判断流程是否存在
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public static bool IsFlowExist(Context ctx, string modelId)
        {
            string sqlExistProcDef = "select count(FID) from T_BF_PROCDEF where FID = @FID";
            // Any count other than 0 counts as existing; -1 is the default value given to
            // ExecuteScalar.
            return DBUtils.ExecuteScalar<int>(ctx, sqlExistProcDef, -1, new SqlParam("@FID", DbType.AnsiString, modelId)) == 0 ? false : true;
        }

        /// <summary>
        /// 回写规则是否存在
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ruleId"></param>
        /// <returns></returns>
        public static bool IsRuleExist(Context ctx, string ruleId)
        {
            string sqlExistRule = "select count(FRULEID) from T_BF_WRITEBACKRULE where FRULEID = @FRULEID";
            // Works like IsFlowExist, but checks T_BF_WRITEBACKRULE by rule id, so any count other
            // than 0 means the rule exists.
            return DBUtils.ExecuteScalar<int>(ctx, sqlExistRule, -1, new SqlParam("@FRULEID", DbType.AnsiString, ruleId)) == 0 ? false : true;
        }
    }
}
