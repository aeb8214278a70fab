/*
 * Reads rule definitions and the warning solutions that reference them, with SQL parameterised by
 * rule ID and by the user's locale LCID for localized names. Stores and reads a rule's trigger
 * operation codes. Clears the real-time warning object data cache. The methods share no state and
 * can be called in any order; each takes the context for database access. Saving trigger actions
 * replaces a rule's whole action set.
 */
using Kingdee.BOS.App.Core.RealTimeWarn.Cache;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Regular;
using Kingdee.BOS.Core.Regular;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.Regular
{
    /// <summary>
    /// 规则服务
    /// </summary>
    public class RegularService : IRegularService
    {
        /// <summary>
        /// 获取规则模型
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="regularId">规则ID</param>
        /// <returns>规则对象</returns>
        public RegularModel GetRegularModel(Context ctx, string regularId)
        {
            // Returned as-is when no row matches. In that case RegularId and the other properties
            // keep their defaults, so callers can check RegularId for a missing rule.
            RegularModel model = new RegularModel();
            // The locale filter sits in the join clause, so a rule with no name row in the
            // user's locale still yields a row, with an empty name.
            string sql = @"
 SELECT T0.FREGULARNUMBER, T0.FREGULAROBJECT, T0.FSUBSYSID, T0.FCOMCONDITIONID, T0.FTARCONDITIONID, T0.FCHOSECONDITION, T1.FREGULARNAME FROM T_BAS_REGULATION T0
 LEFT JOIN T_BAS_REGULATION_L T1 ON T0.FID=T1.FID AND T1.FLocaleID=@FLocaleID WHERE T0.FID=@FID ";
            // The LCID parameter selects the name row in the current user's language.
            List<SqlParam> parameters = new List<SqlParam>
            {
                new SqlParam("@FID", KDDbType.AnsiString,regularId),
                new SqlParam("@FLocaleID", KDDbType.Int32,ctx.UserLocale.LCID)
            };
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql, parameters))
            {
                // The loop assigns the model on every row, so if several rows came back, the last
                // one's values would remain.
                while (dataReader.Read())
                {
                    int subSysId = 0;
                    // A NULL, empty or non-numeric FSUBSYSID leaves subSysId at 0.
                    int.TryParse(Util.ObjectUtils.GetString(dataReader["FSUBSYSID"]), out subSysId);
                    model.RegularId = regularId;
                    model.RegularNumber = Util.ObjectUtils.GetString(dataReader["FREGULARNUMBER"]);
                    model.RegularName = Util.ObjectUtils.GetString(dataReader["FREGULARNAME"]);
                    model.RegularObject = Util.ObjectUtils.GetString(dataReader["FREGULAROBJECT"]);
                    model.SubSysid = subSysId;
                    model.ComConditionId = Util.ObjectUtils.GetString(dataReader["FCOMCONDITIONID"]);
                    model.TarConditionId = Util.ObjectUtils.GetString(dataReader["FTARCONDITIONID"]);
                    model.ChoseCondition = Util.ObjectUtils.GetString(dataReader["FCHOSECONDITION"]);
                }
            }
            return model;
        }

        /// <summary>
        ///保存规则触发操作
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="regularId">规则ID</param>
        /// <param name="operationList">操作编码集合</param>
        public void SaveRegularTriggerAction(Context ctx, string regularId, List<string> operationList)
        {
            //先删除原有的规则触发操作
            string sql = "DELETE FROM T_BAS_REGTRIGGERSELECT WHERE FREGULARID=@FREGULARID";
            // Every existing action row of the rule is deleted before the new ones are inserted,
            // so the list fully replaces the stored set. An empty list leaves the rule with no
            // trigger actions.
            List<SqlParam> parameters = new List<SqlParam>
            {
                new SqlParam("@FREGULARID", KDDbType.AnsiString,regularId),
            };
            DBUtils.Execute(ctx, sql, parameters);
            foreach (var operationNumber in operationList)
            {
                string insertSql = "INSERT INTO T_BAS_REGTRIGGERSELECT(FID,FREGULARID,FTRIGGERACTION) VALUES (@FID,@FREGULARID,@FTRIGGERACTION)";
                // Each inserted row takes its own new key from the database sequence. Duplicate
                // codes in operationList are stored as separate rows.
                string fid = ServiceFactory.GetDBService(ctx).GetSequenceString(1).First();
                List<SqlParam> parametersHead = new List<SqlParam>
                {
                    new SqlParam("@FID", KDDbType.AnsiString,fid),
                    new SqlParam("@FREGULARID", KDDbType.AnsiString,regularId),
                    new SqlParam("@FTRIGGERACTION", KDDbType.AnsiString,operationNumber),
                };
                DBUtils.Execute(ctx, insertSql, parametersHead);
            }
        }

        /// <summary>
        /// 获取当前规则触发操作集合
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="regularId">规则ID</param>
        /// <returns>触发操作编码集合</returns>
        public List<string> GetRegularTriggerActiong(Context ctx, string regularId)
        {
            // Returns an empty list, never null, when the rule has no stored actions.
            List<string> operationCodes = new List<string>();
            string sql = "SELECT FTRIGGERACTION FROM T_BAS_REGTRIGGERSELECT WHERE FREGULARID=@FREGULARID";
            List<SqlParam> parameters = new List<SqlParam>
            {
                new SqlParam("@FREGULARID", KDDbType.AnsiString,regularId),
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, parameters))
            {
                while (reader.Read())
                {
                    operationCodes.Add(Util.ObjectUtils.GetString(reader["FTRIGGERACTION"]));
                }
            }
            return operationCodes;
        }

        /// <summary>
        /// 获取规则引用集合
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="regularId">规则ID</param>
        /// <returns>规则引用集合</returns>
        public List<RegularRefModel> GetRegularRef(Context ctx, string regularId)
        {
            List<RegularRefModel> regularRefList = new List<RegularRefModel>();
            // Only solutions whose document status is B or C are returned. Because that test is in
            // the WHERE clause, reference rows whose solution record is missing are dropped too.
            // The solution name and the rule name are both localized with the same LCID.
            string sql = @"SELECT T0.FID, T1.FBILLNO AS SLBILLNO, T2.FNAME AS SLNAME, T0.FRULEID, T3.FREGULARNUMBER, T4.FREGULARNAME  FROM T_BAS_RTWARNSLRULE T0  
LEFT JOIN T_BAS_RTIMEWARNSOLUTION T1 ON T0.FID=T1.FID 
LEFT JOIN T_BAS_RTIMEWARNSOLUTION_L T2 ON T1.FID=T2.FID AND T2.FLOCALEID=@FLOCALEID
LEFT JOIN T_BAS_REGULATION T3 ON T0.FRULEID=T3.FID
LEFT JOIN T_BAS_REGULATION_L T4 ON T4.FID=T3.FID AND T4.FLOCALEID=@FLOCALEID
WHERE T0.FRULEID=@FRULEID AND T1.FDOCUMENTSTATUS IN ('B','C') ";
            List<SqlParam> parameters = new List<SqlParam>
            {
                new SqlParam("@FRULEID", KDDbType.AnsiString, regularId),
                new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID)
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, parameters))
            {
                while (reader.Read())
                {
                    // One model per referencing row; a rule referenced by several solutions gives
                    // several entries.
                    RegularRefModel refModel = new RegularRefModel();
                    refModel.SlFid = Util.ObjectUtils.GetString(reader["FID"]);
                    refModel.SlBillNo = Util.ObjectUtils.GetString(reader["SLBILLNO"]);
                    refModel.SlName = Util.ObjectUtils.GetString(reader["SLNAME"]);
                    refModel.RegularId = Util.ObjectUtils.GetString(reader["FRULEID"]);
                    refModel.RegularNumber = Util.ObjectUtils.GetString(reader["FREGULARNUMBER"]);
                    refModel.RegularName = Util.ObjectUtils.GetString(reader["FREGULARNAME"]);
                    regularRefList.Add(refModel);
                }
            }
            return regularRefList;
        }


        /// <summary>
        /// 清除指定对象类型的实时预警对象数据缓存
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strObjectTypeId">对象类型ID</param>
        public void ClearCache(Context ctx, string strObjectTypeId)
        {
            // The cache object is bound to the given object type and Clear is called on it.
            var warnObjectDataCache = new WarnObjectDataCache(ctx, strObjectTypeId);
            warnObjectDataCache.Clear();
        }

        /// <summary>
        /// 清空实时预警对象数据缓存
        /// </summary>
        /// <param name="ctx">上下文</param>
        public void ClearAllCache(Context ctx)
        {
            // Here the cache is bound to an empty object type and ClearCache is called, unlike the
            // single-type Clear above.
            var warnObjectDataCache = new WarnObjectDataCache(ctx, string.Empty);
            warnObjectDataCache.ClearCache();
        }


    }
}
