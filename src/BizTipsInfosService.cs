/*
 * Reads, saves and prunes business tip records and their feedback ("investigate") records in the
 * T_BOS_BIZTIPS family of tables for one context. Queries load the form metadata "BOS_BIZTIPS" or
 * "BOS_BIZTIPS_INVESTIGATE", pass a QueryBuilderParemeter to the view service, and wrap each
 * returned DynamicObject in KDBizTipsInfos or KDBizTipsInvestigate, keyed by number or id. Writes
 * build DynamicObjects through FillIn and persist them with BusinessDataWriter. A row numbered
 * "__KD_BOS_UPDATE_FLAG" carries a change time: GetBizTipsInfos reports it and SaveBizTipsInfos
 * bumps it. Other methods run direct SQL for batch single-field updates, latest-date lookups,
 * subsystem lookups and date-based cleanup; none of them reads the bizHost argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.BizTipsInfo;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Service over tip and investigate data with no instance state; every method takes the context
    /// it works in as a parameter.
    /// </summary>
    public class BizTipsInfosService : IBizTipsInfosService
    {
        /// <summary>
        /// Sentinel returned by ExistBizTipsInfos instead of a FID, meaning the tip already exists
        /// and must not be overwritten; SaveBizTipsInfos compares both FIDs and the tips' own Id
        /// values against it.
        /// </summary>
        private const string C_Forbit_Update_Flag = "Forbit_Update";

        /// <summary>
        /// 获取租户下提示信息集合
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="bizHost">BIZHOST</param>
        /// <param name="param">提示信息查询参数</param>
        /// <returns>提示信息</returns>
        public IDictionary<string, IBizTipsInfos> GetBizTipsInfos(Context ctx, string bizHost, KDBizTipsQueryParameter param)
        {
            // A null parameter is replaced by a default one built from the context, so the filter
            // and limit calls below always have an object to work on.
            if (param == null)
            {
                param = new KDBizTipsQueryParameter(false, ctx);
            }

            DateTime lastDate = DateTime.MinValue;
            Dictionary<string, IBizTipsInfos> tipsInfos = null;
            
            KDBizTipsQueryParameter end = null;
            var noCache = param.NoCache;
            IKCacheManager cacheMgr = null;
            
            end = param;
            

            // If the "BOS_BIZTIPS" form metadata cannot be loaded, the method logs and returns
            // null rather than an empty dictionary.
            FormMetadata metaData = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_BIZTIPS", true) as FormMetadata;
            if (metaData == null)
            {
                Logger.Info("BOS", string.Format("{0}'s MetaData:{1} Is Null!","GetBizTipsInfos()","BOS_BIZTIPS"));
                return tipsInfos;
            }
            // Rows are ordered by number and then extend type, so when several rows share a number
            // the later assignment into the dictionary wins, leaving the row with the highest
            // FExtendType.
            QueryBuilderParemeter para = new QueryBuilderParemeter
            {
                BusinessInfo = metaData.BusinessInfo,
                TableName = metaData.BusinessInfo.RootTable.Entity.TableName,
                FormId = metaData.BusinessInfo.GetForm().Id,
                OrderByClauseWihtKey = " FNumber, FExtendType"
            };
            // A QueryLimit of -1 means no row cap; any other value becomes the TOP row count.
            if (param.QueryLimit != -1)
            {
                para.TopRowCount = param.QueryLimit;
            }
            // IsAll uses the default filter, while otherwise the parameter writes its own filter
            // text and appends its SQL parameters into the query's parameter list through the ref
            // argument.
            if (param.IsAll)
            {
                if (cacheMgr != null)
                {
                    cacheMgr.Remove("BOS_BIZTIPS");
                }
                para.FilterClauseWihtKey = param.GetFilterClauseWihtKeyDefault(0);
            }
            else
            {
                List<SqlParam> sqlParam = para.SqlParams;
                para.FilterClauseWihtKey = param.GetFilterClauseWihtKey(ref sqlParam);
            }
            if (tipsInfos == null)
            {
                tipsInfos = new Dictionary<string, IBizTipsInfos>();
            }

            IViewService viewService = ServiceHelper.GetService<IViewService>();
            // While loading, the largest ModifyDate seen is kept in lastDate; it stays
            // DateTime.MinValue when no rows come back.
            DynamicObject[] dynObjs = viewService.Load(ctx, metaData.BusinessInfo.GetDynamicObjectType(), para);
            if (dynObjs != null)
            {
                int i = 0;
                foreach (DynamicObject obj in dynObjs)
                {
                    KDBizTipsInfos tipInfo = new KDBizTipsInfos(obj);
                    if (lastDate < tipInfo.ModifyDate)
                    {
                        lastDate = tipInfo.ModifyDate;
                    }
                    tipsInfos[tipInfo.Number] = tipInfo;
                    ++i;
                }
            }
            if (cacheMgr != null)
            {
                cacheMgr.Put("__KD_BOS_UPDATE_FLAG", lastDate, KDBizTipsManager.GetCacheTimeSpan(), new List<string> { "BOS_BizTips" });
                cacheMgr.Put("BOS_BIZTIPS", tipsInfos, KDBizTipsManager.GetCacheTimeSpan(), new List<string> { "BOS_BizTips" });
            }
            // Incremental mode, used only when not IsAll and both dates are real: timeTick is the
            // earlier of the caller's date and the newest loaded date. For example, a caller date
            // of 10:00, a newest row at 12:00 and rows at 9:00, 11:00 and 12:00 give timeTick
            // 10:00, so 11:00 and 12:00 are kept.
            if (!param.IsAll && lastDate != DateTime.MinValue
                && param.ModifyDate != DateTime.MinValue)
            {
                Dictionary<string, IBizTipsInfos> newTipsInfos = new Dictionary<string, IBizTipsInfos>();
                var timeTick = lastDate > param.ModifyDate ? param.ModifyDate : lastDate;
                // Equal dates mean nothing has changed, so the result stays empty. A caller date
                // later than every row (say 13:00 against 12:00) gives timeTick 12:00, and no row
                // is strictly newer.
                if (lastDate != param.ModifyDate)
                {
                    foreach (KeyValuePair<string, IBizTipsInfos> item in tipsInfos)
                    {
                        if (item.Value.ModifyDate > timeTick)
                        {
                            newTipsInfos[item.Key] = item.Value;
                        }
                    }
                }
                tipsInfos = newTipsInfos;
            }
            // The flag entry is always added last and carries lastDate, so callers get the newest
            // modify time even when the filtered set is empty; it overwrites any loaded row with
            // that same number.
            tipsInfos["__KD_BOS_UPDATE_FLAG"] = new KDBizTipsInfos()
            {
                Number = "__KD_BOS_UPDATE_FLAG",
                ModifyDate = lastDate
            };
            return tipsInfos;
        }

        /// <summary>
        /// 获取租户下不命中的提示信息集合
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="bizHost">BIZHOST</param>
        /// <param name="param">提示信息查询参数</param>
        /// <returns>未命中的提示信息</returns>
        public IDictionary<string, IBizTipsInfos> GetUnhitBizTipsInfos(Context ctx, string bizHost, KDBizTipsQueryParameter param)
        {
            // With no parameter, the default query asks for UnhitType 1 with no date floor.
            if (param == null) {
                param = new KDBizTipsQueryParameter(false, ctx)
                {
                    UnhitType = 1,
                    ModifyDate = DateTime.MinValue
                };
            }
            Dictionary<string, IBizTipsInfos> unhitTipsInfos = null;

            FormMetadata metaData = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_BIZTIPS", true) as FormMetadata;
            // Rows come newest first, and later rows overwrite earlier ones under the same Number,
            // so for a repeated number the oldest matching row is the one returned.
            QueryBuilderParemeter para = new QueryBuilderParemeter
            {
                BusinessInfo = metaData.BusinessInfo,
                TableName = metaData.BusinessInfo.RootTable.Entity.TableName,
                FormId = metaData.BusinessInfo.GetForm().Id,
                OrderByClauseWihtKey = " FMODIFYDATE DESC"
            };
            List<SqlParam> sqlParam = para.SqlParams;
            para.FilterClauseWihtKey = param.GetFilterClauseWihtKey(ref sqlParam);

            // Unlike GetBizTipsInfos, the result has no update-flag entry, no row cap and no date
            // filtering beyond what the parameter's own filter applies.
            unhitTipsInfos = new Dictionary<string, IBizTipsInfos>();

            IViewService viewService = ServiceHelper.GetService<IViewService>();
            DynamicObject[] dynObjs = viewService.Load(ctx, metaData.BusinessInfo.GetDynamicObjectType(), para);
            if (dynObjs != null)
            {
                int i = 0;
                foreach (DynamicObject obj in dynObjs)
                {
                    KDBizTipsInfos tipInfo = new KDBizTipsInfos(obj);

                    unhitTipsInfos[tipInfo.Number] = tipInfo;
                    ++i;
                }
            }
            return unhitTipsInfos;
        }

        /// <summary>
        /// 保存提示信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="bizHost">BIZHOST</param>
        /// <param name="tips">待保存提示信息</param>
        /// <returns>操作结果</returns>
        public Dictionary<string, bool> SaveBizTipsInfos(Context ctx, string bizHost, List<IBizTipsInfos> tips)
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            List<string> deleteIds = new List<string>();
            FormMetadata metaData = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_BIZTIPS", true) as FormMetadata;
            BusinessInfo bf = metaData.BusinessInfo;
            DynamicObjectType obType = bf.GetDynamicObjectType();
            List<DynamicObject> objs = new List<DynamicObject>();
            bool isUnhit = false;
            // First pass: isUnhit becomes true as soon as any tip has IsUnhit false, and each tip
            // is then checked against the table for an existing row.
            foreach(IBizTipsInfos tip in tips)
            {
                if(!isUnhit && !tip.IsUnhit)
                {
                    isUnhit = true;
                }
               
                string curId = ExistBizTipsInfos(ctx, tip);
                // The sentinel skips the tip entirely. A non-empty FID marks the old row for
                // deletion before the replacement is inserted, and an empty result means a plain
                // insert.
                if (C_Forbit_Update_Flag != curId)
                {
                    if (!string.IsNullOrWhiteSpace(curId))
                    {
                        deleteIds.Add(curId);
                    }
                    DynamicObject obj = null;
                    obj = obType.CreateInstance() as DynamicObject;
                    tip.FillIn(ref obj);
                    objs.Add(obj);
                }
            }

            // Deletes run before the save, so a replaced tip never coexists with its old row under
            // the same number and extend type.
            if (deleteIds.Count > 0)
            {
                BusinessDataWriter bufWriter = new BusinessDataWriter(ctx);
                bufWriter.Delete(deleteIds.ToArray(), obType);
            }

            if (objs.Count > 0)
            {
                BusinessDataWriter bufWriter = new BusinessDataWriter(ctx);
                bufWriter.Save(objs.ToArray());
            }

            // Bumping FMODIFYDATE on the flag row to the current server time lets a later
            // GetBizTipsInfos report a newer last date, so callers polling with an older date see
            // a change.
            if (isUnhit)
            {
                StringBuilder sbUpdate = new StringBuilder();
                sbUpdate.Append("UPDATE T_BOS_BIZTIPS SET FMODIFYDATE = @MODIFYDATE WHERE FNUMBER=@V_NUMBER");
                List<SqlParam> updateparams = new List<SqlParam>();
                updateparams.Add(new SqlParam("@MODIFYDATE", KDDbType.DateTime, DateTime.Now));
                updateparams.Add(new SqlParam("@V_NUMBER", KDDbType.AnsiString, "__KD_BOS_UPDATE_FLAG"));
                DBUtils.Execute(ctx, sbUpdate.ToString(), updateparams.ToArray());
            }
            // The result is keyed by each input tip's own Id, skipping empty ids and the sentinel.
            // It is built from the inputs, so a tip skipped above still appears as true if its Id
            // is set.
            foreach(IBizTipsInfos tip in tips)
            {
                if(C_Forbit_Update_Flag != tip.Id && !string.IsNullOrWhiteSpace(tip.Id))
                {
                    result[tip.Id] = true;
                }
            }
            return result;
        }

        public bool UpdateBizTipsInfosField(Context ctx, string bizHost, KDBatchUpdateParameter param)
        {
            bool ret = true;
            // A null parameter, null Keys or an empty key array does nothing and returns true.
            string[] ids = param != null && param.Keys != null ? param.Keys : null;
            if (ids != null && ids.Length > 0)
            {             
                List<SqlObject> sqlPkgs = new List<SqlObject>();
                // Table and key column default to T_BOS_BIZTIPS and FNUMBER when blank. All three
                // names are spliced into the SQL text, so each must pass IsSqlIdentifier or the
                // method returns false before anything runs.
                string tableName = string.IsNullOrWhiteSpace(param.TableName) ? "T_BOS_BIZTIPS" : param.TableName;
                string keyFieldName = string.IsNullOrWhiteSpace(param.KeyFieldName) ? "FNUMBER" : param.KeyFieldName;
                if (!IsSqlIdentifier(tableName) || !IsSqlIdentifier(keyFieldName) || !IsSqlIdentifier(param.PropertyName))
                {
                    return false;
                }
                foreach (var key in ids)
                {
                    // One UPDATE per key, all sent in a single ExecuteBatch call. The column name
                    // is upper-cased in the statement text, and the value parameter is named "@V_"
                    // plus the property name.
                    string cmdText = string.Format("UPDATE {0} SET {1} = @V_{1} WHERE {2}=@V_PKVALUE;", tableName, param.PropertyName.ToUpperInvariant(), keyFieldName);
                    List<SqlParam> pars = new List<SqlParam>();
                    // Boolean values are converted to the strings "1" or "0" and sent as
                    // AnsiString; other types pass through unchanged.
                    var ty = GetUpdateValueType(param.DBType);
                    var value = GetUpdateValue(param.DBType, param.Value);
                    pars.Add(new SqlParam(string.Format("@V_{0}", param.PropertyName), ty, value, ParameterDirection.Input));
                    pars.Add(new SqlParam("@V_PKVALUE", KDDbType.AnsiString, key));
                    sqlPkgs.Add(new SqlObject(cmdText, pars));
                }
                DBUtils.ExecuteBatch(ctx, sqlPkgs);
            }
            return ret;
        }

        /// <summary>
        /// Accepts only non-blank names made of letters, digits and underscores. For example
        /// "T_BOS_BIZTIPS" passes, while "dbo.T" or "F1 F2" fail because of the dot or space.
        /// char.IsLetterOrDigit also accepts non-ASCII letters.
        /// </summary>
        private static bool IsSqlIdentifier(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            foreach (char ch in name)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Maps Boolean to AnsiString to match the "1"/"0" text that GetUpdateValue produces; every
        /// other type is returned unchanged.
        /// </summary>
        private KDDbType GetUpdateValueType(KDDbType ty)
        {
            var ret = ty;
            if(ty == KDDbType.Boolean)
            {
                ret = KDDbType.AnsiString;
            }
            return ret;
        }

        /// <summary>
        /// For Boolean, the value's ToString is parsed with bool.TryParse. "True" becomes "1",
        /// while "yes", a parse failure or null all become "0".
        /// </summary>
        private object GetUpdateValue(KDDbType ty, object value)
        {
            var ret = value;
            if(ty == KDDbType.Boolean)
            {
                bool val = false;
                if(value != null)
                {
                    bool.TryParse(value.ToString(), out val);
                }
                ret = val ? "1" : "0";
            }
            return ret;
        }

        /// <summary>
        /// 获取目标租户下提示信息最后更新时间
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="bizHost">BIZHOST</param>
        /// <returns>提示信息最后更新时间</returns>
        public DateTime GetBizTipsLastDate(Context ctx, string bizHost)
        {
            // Returns the newest FMODIFYDATE across every tip row, including the flag row. It
            // returns DateTime.MinValue when the context is null, the table is empty or the query
            // throws; the exception is only logged.
            DateTime ret = DateTime.MinValue;
            try
            {
                if (ctx != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("SELECT TOP 1 FMODIFYDATE FROM T_BOS_BIZTIPS ");
                    sb.Append("Order By FMODIFYDATE Desc");
                    List<SqlParam> parameters = new List<SqlParam>();
                     ret = DBUtils.ExecuteScalar<DateTime>(ctx, sb.ToString(), DateTime.MinValue, parameters.ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.Info("BOS", string.Format("{0} is missing! {1}","BOS_BIZTIPS",ex.Message));
            }
            return ret;
        }

        /// <summary>
        /// 判断提示信息是否已经存在
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="bizTipsInfos">提示信息</param>
        /// <returns>允许覆盖时返回已存在提示信息的FID，不允许修改时返回禁止更新标志</returns>
        private string ExistBizTipsInfos(Context ctx, IBizTipsInfos bizTipsInfos)
        {
            // The result has three meanings: empty means no matching row (insert); a FID means an
            // existing row that may be replaced; the sentinel means an existing row that must be
            // kept.
            string ret = string.Empty;
            try
            {
                // A null context or blank Number skips the lookup and returns empty, so the tip is
                // saved as new.
                if (ctx != null && !string.IsNullOrWhiteSpace(bizTipsInfos.Number))
                {
                    StringBuilder sb = new StringBuilder();
                    // Existence is decided by number plus extend type, and TOP 1 takes a single
                    // row even if duplicates exist.
                    sb.Append("SELECT TOP 1 FID, FDOCUMENTSTATUS FROM T_BOS_BIZTIPS WHERE FNUMBER=@V_NUMBER AND FEXTENDTYPE=@EXTENDTYPE");
                    List<SqlParam> parameters = new List<SqlParam>();
                    parameters.Add(new SqlParam("@V_NUMBER", KDDbType.AnsiString, bizTipsInfos.Number));
                    parameters.Add(new SqlParam("@EXTENDTYPE", KDDbType.Int32, (int)bizTipsInfos.ExtendType));

                    string[][] ids = DBUtils.ExecuteEnumerable(
                            ctx,
                            sb.ToString(),
                            CommandType.Text,
                            parameters.ToArray())
                        .Select(p => new[] { p.GetString(0), p.GetString(1) }).ToArray();

                    string isPresetFlag = string.Empty;
                    string documentStatus = string.Empty;
                    if (ids.Length > 0)
                    {
                        // isPresetFlag holds the FID from the first column, despite its name.
                        isPresetFlag = ids[0][0];
                        documentStatus = ids[0][1];
                    }

                    // Force-update tips and the flag row return the existing FID, which may be
                    // empty, so they are replaced or inserted. Any other tip that already exists
                    // gets the sentinel.
                    if (bizTipsInfos.IsForceUpdate || bizTipsInfos.Number == "__KD_BOS_UPDATE_FLAG")
                    {
                        ret = isPresetFlag;
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(isPresetFlag))
                        {
                            ret = C_Forbit_Update_Flag;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any database error the tip is treated as not existing, so the caller inserts
                // it without deleting anything.
                ret = string.Empty;
                Logger.Info("BOS", string.Format("{0} is missing! {1}","BOS_BIZTIPS", ex.Message));
            }
            return ret;
        }

        /// <summary>
        /// 获取提示信息的最后更新时间
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="bizHost">BIZHOST</param>
        /// <returns>最后更新时间</returns>
        private DateTime GetBizTipsInfosLastModifyDate(Context ctx, string bizHost, KDBizTipsQueryParameter param)
        {
            // Looks up the newest FMODIFYDATE of the row numbered "KD_BOS_Upload_LastDateTime". It
            // falls back to the current time when there is no context, no row (the ExecuteScalar
            // default) or an error.
            DateTime ret = DateTime.Now;
            try
            {
                if (ctx != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("SELECT TOP 1 FMODIFYDATE FROM T_BOS_BIZTIPS ");
                    sb.Append("WHERE FNUMBER=@V_Number ");
                    sb.Append("Order By FMODIFYDATE Desc");
                    List<SqlParam> parameters = new List<SqlParam>();
                    parameters.Add(new SqlParam("@V_Number", KDDbType.String, "KD_BOS_Upload_LastDateTime"));
                    DateTime dt = DBUtils.ExecuteScalar<DateTime>(ctx,
                        sb.ToString(), DateTime.Now, parameters.ToArray());
                    ret = dt;
                }
            }
            catch (Exception ex)
            {
                ret = DateTime.Now;
                Logger.Info("BOS", string.Format("{0} get T_BOS_BIZTIPS.FMODIFYDATE error! {1}","BOS_BIZTIPS", ex.Message));
            }
            return ret;
        }

        public Dictionary<string, bool> SaveInvestigates(Context ctx, string bizHost, List<KDBizTipsInvestigate> invests)
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            // Input ids are captured before exclusion because ExclueExistsInvestigates removes
            // entries from the list. The result therefore reports every non-empty input id as
            // true, including ones already stored.
            Dictionary<string, bool> tmpResult = new Dictionary<string, bool>();
            FormMetadata metaData = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_BIZTIPS_INVESTIGATE", true) as FormMetadata;
            BusinessInfo bf = metaData.BusinessInfo;
            DynamicObjectType obType = bf.GetDynamicObjectType();
            List<DynamicObject> objs = new List<DynamicObject>();

            // newInvests refers to the same list object as invests, so removals made through the
            // ref call below also change the caller's list.
            List<KDBizTipsInvestigate> newInvests = invests;

            foreach (KDBizTipsInvestigate invest in invests)
            {
                if (!string.IsNullOrWhiteSpace(invest.Id))
                {
                    tmpResult[invest.Id] = true;
                }
            }
            // Investigates whose FID already exists in T_BOS_BIZTIPS_INVE are dropped here; only
            // the rest are created and saved.
            ExclueExistsInvestigates(ctx, ref newInvests);
            foreach (KDBizTipsInvestigate invest in newInvests)
            {
                DynamicObject obj = null;
                obj = obType.CreateInstance() as DynamicObject;
                invest.FillIn(ref obj);
                objs.Add(obj);
            }

            if (objs.Count > 0)
            {
                BusinessDataWriter bufWriter = new BusinessDataWriter(ctx);
                bufWriter.Save(objs.ToArray());
            }

            //更新反馈意见默认内容
            string sqlStr = @"UPDATE T_BOS_BIZTIPS_INVE 
SET FREMARK = (SELECT TOP 1 
    (CASE WHEN (T2.FDESCRIPTION IS NULL OR LEN(T2.FDESCRIPTION) < 1) AND (T3.FREMARK IS NULL OR len(T3.FREMARK)<1) THEN N'.' 
     ELSE (CASE WHEN T3.FREMARK is NULL OR T3.FREMARK in (N'.',N'..') THEN N'...'
              ELSE T2.FDESCRIPTION END) END) AS FDESCRIPTION
	FROM T_BOS_BIZTIPS_INVE T3 LEFT JOIN T_BOS_BIZTIPS T1 ON T3.FBIZTIPSNUMBER = T1.FNUMBER 
	 LEFT JOIN T_BOS_BIZTIPS_L T2 ON T1.FID = T2.FID AND T2.FLOCALEID = 2052
	WHERE T3.FBIZTIPSNUMBER = T_BOS_BIZTIPS_INVE.FBIZTIPSNUMBER AND (T3.FREMARK IS NULL OR LEN(T3.FREMARK) <= 2))
WHERE (FREMARK IS NULL OR LEN(FREMARK) <= 2)";
            DBUtils.Execute(ctx, sqlStr);
            foreach (KeyValuePair<string, bool> item in tmpResult)
            {
                result[item.Key] = item.Value;
            }
            return result;
        }

        /// <summary>
        /// Removes from the list every item whose Id already exists as a FID in T_BOS_BIZTIPS_INVE,
        /// and returns true when at least one was removed.
        /// </summary>
        private bool ExclueExistsInvestigates(Context ctx, ref List<KDBizTipsInvestigate> invests)
        {
            bool result = false;
            try
            {
                if (ctx != null && invests.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    // The ids are joined with commas, the leading comma is stripped and the text
                    // is split back into an array. For example ids "a" and "b" build ",a,b", then
                    // "a,b", then ["a","b"].
                    foreach (var item in invests)
                    {
                        if (!string.IsNullOrWhiteSpace(item.Id))
                        {
                            sb.AppendFormat(",{0}", item.Id);
                        }
                    }
                    if (sb.Length > 0)
                    {
                        sb.Remove(0, 1);
                    }
                    List<KDBizTipsInvestigate> deleteItems = new List<KDBizTipsInvestigate>();
                    if(!string.IsNullOrWhiteSpace(sb.ToString()))
                    {
                        var aIds = sb.ToString().Split(',');
                        sb = new StringBuilder();
                        // The id array is passed as a single table-valued parameter and joined
                        // against the table, so one query checks all ids whatever their count.
                        sb.AppendLine("SELECT A.FID FROM T_BOS_BIZTIPS_INVE A join " + StringUtils.GetSqlWithCardinality(aIds.Length, "@IDS", 2, true) + " B ON A.FID=B.FId");
                        List<SqlParam> sqlParam = new List<SqlParam>();
                        sqlParam.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, aIds));

                        Dictionary<string, bool> oldInstances = new Dictionary<string, bool>();
                        using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sb.ToString(), sqlParam))
                        {
                            while (dataReader.Read())
                            {
                                var metaId = dataReader[0] == null ? "" : dataReader[0].ToString();
                                if (!string.IsNullOrWhiteSpace(metaId))
                                {
                                    oldInstances[metaId] = true;
                                }
                            }
                        }

                        foreach (KDBizTipsInvestigate item in invests)
                        {
                            if (!string.IsNullOrWhiteSpace(item.Id) 
                                && oldInstances.ContainsKey(item.Id))
                            {
                                deleteItems.Add(item);
                            }
                        }

                        // Removal happens after the matching loop, so the list is never changed
                        // while it is being enumerated.
                        foreach (KDBizTipsInvestigate item in deleteItems)
                        {
                            invests.Remove(item);
                        }
                    }
                    result = deleteItems.Count > 0;
                }
            }
            catch (Exception ex)
            {
                result = false;
                Logger.Info("BOS", string.Format("{0} is missing! {1}","BOS_BIZTIPS_INVESTIGATE", ex.Message));
            }
            return result;
        }

        public Dictionary<string, KDBizTipsInvestigate> GetInvestigates(Context ctx, string bizHost, KDBizTipInvestigateQueryParameter param)
        {
            Dictionary<string, KDBizTipsInvestigate> invests = null;            

            FormMetadata metaData = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_BIZTIPS_INVESTIGATE", true) as FormMetadata;
            // Missing "BOS_BIZTIPS_INVESTIGATE" metadata returns null instead of an empty
            // dictionary.
            if (metaData == null)
            {
                Logger.Info("BOS", string.Format("{0}'s MetaData:{1} Is Null!", "GetInvestigates()", "BOS_BIZTIPS_INVESTIGATE"));
                return invests;
            }
            KDBizTipInvestigateQueryParameter prior = param;
            
            // Results are ordered newest first and keyed by Id, with later rows replacing earlier
            // ones under the same Id; a QueryLimit other than -1 caps the row count.
            QueryBuilderParemeter para = new QueryBuilderParemeter
            {
                BusinessInfo = metaData.BusinessInfo,
                TableName = metaData.BusinessInfo.RootTable.Entity.TableName,
                FormId = metaData.BusinessInfo.GetForm().Id,
                OrderByClauseWihtKey = " FMODIFYDATE DESC"
            };
            List<SqlParam> sqlParam = para.SqlParams;
            para.FilterClauseWihtKey = param.GetFilterClauseWihtKey(ref sqlParam);
            if (prior.QueryLimit != -1)
            {
                para.TopRowCount = prior.QueryLimit;
            }

            if(invests == null)
            {
                invests = new Dictionary<string, KDBizTipsInvestigate>();
            }

            IViewService viewService = ServiceHelper.GetService<IViewService>();
            DynamicObject[] dynObjs = viewService.Load(ctx, metaData.BusinessInfo.GetDynamicObjectType(), para);
            if (dynObjs != null)
            {
                int i = 0;
                foreach (DynamicObject obj in dynObjs)
                {
                    KDBizTipsInvestigate invest = new KDBizTipsInvestigate(obj);
                    invests[invest.Id] = invest;
                    ++i;
                }
            }
            return invests;
        }

        /// <summary>
        /// Returns the FTOPCLASSID of the top class linked to the given subsystem FID. It returns
        /// an empty string when there is no match, the context is null or the query throws.
        /// </summary>
        public string GetDomainFNumber(Context ctx, string subSystemFID)
        {
            string fNumber = string.Empty;
            try
            {
                if (ctx != null)
                {
                    string strSql = @"SELECT TOP 1 C.FTOPCLASSID FROM T_META_TOPCLASS C LEFT JOIN T_META_SUBSYSTEM S ON C.FTOPCLASSID=S.FTOPCLASSID WHERE S.FID=@FID";

                    SqlParam[] parameters = new SqlParam[] {
                        new SqlParam("@FID",KDDbType.AnsiString,subSystemFID)
                    };

                    fNumber = DBUtils.ExecuteScalar(ctx,
                    strSql, string.Empty, parameters);
                }
            }
            catch (Exception ex)
            {
                Logger.Info("BOS", string.Format("{0} is missing! {1}","BOS_BIZTIPS", ex.Message));
            }
            return fNumber;
        }

        /// <summary>
        /// 清理租户下过期数据
        /// </summary>
        /// <returns>清理结果</returns>
        public bool ClearObsoleteData(Context ctx, string bizHost)
        {
            bool ret = true;
            try
            {
                if (ctx != null)
                {
                    //本地租户自动删除
                    KDBizTipsServerConfig config = KDBizTipsServerConfig.GetServerConfig();
                    // Returns false without deleting anything when the server config marks this
                    // server as the center; only other servers prune their data.
                    if(config.IsCenter) return false;
                    //已执行的提示信息保留30天
                    string strFilter = "";

                    // A non-positive ObsoleteDays falls back to 30. The cutoff is today minus that
                    // many days as a yyyy-MM-dd date, so 30 days taken on a given day removes rows
                    // modified before midnight 30 days earlier.
                    int iObsoleteDays = config.ObsoleteDays;
                    if (iObsoleteDays <= 0)
                    {
                        iObsoleteDays = 30;
                    }
                    string strTypeDate = (iObsoleteDays == 0 ? DateTime.Now : DateTime.Now.AddDays(-1 * iObsoleteDays)).ToString("yyyy-MM-dd");
                    strFilter = string.Format("FMODIFYDATE < CONVERT(DATETIME, '{0}')", strTypeDate);

                    // Tips are removed only when older than the cutoff, with FISUNHIT '1',
                    // FDOCUMENTSTATUS 'A' and FISSYSPRESET '0'; preset or other-status tips are
                    // never touched.
                    string strWhere = string.Format(" ({0}) AND FISUNHIT='1' AND FDOCUMENTSTATUS='A' AND FISSYSPRESET='0'", strFilter);

                    List<string> sqlList = new List<string>();
                    // Deletion runs from the deepest child table up: entry locale rows, then
                    // entries, then header locale rows, then headers, because each child query
                    // finds its rows through the header rows that still exist.
                    string strSQL =
                        string.Format("DELETE FROM T_BOS_BIZTIPS_ENTRY_L " +
                                        "WHERE EXISTS (SELECT FENTRYID FROM T_BOS_BIZTIPS_ENTRY B INNER JOIN (SELECT FID FROM T_BOS_BIZTIPS " +
                                        "WHERE {0}) A ON A.FID=B.FID WHERE T_BOS_BIZTIPS_ENTRY_L.FENTRYID=B.FENTRYID);", strWhere);
                    sqlList.Add(strSQL);
                    strSQL =
                        string.Format("DELETE FROM T_BOS_BIZTIPS_ENTRY " +
                                        "WHERE EXISTS (SELECT FID FROM T_BOS_BIZTIPS " +
                                        "WHERE {0} AND T_BOS_BIZTIPS_ENTRY.FID=T_BOS_BIZTIPS.FID);", strWhere);
                    sqlList.Add(strSQL);
                    strSQL =
                        string.Format("DELETE FROM T_BOS_BIZTIPS_L " +
                                        "WHERE EXISTS (SELECT FID FROM T_BOS_BIZTIPS " +
                                        "WHERE {0} AND T_BOS_BIZTIPS_L.FID=T_BOS_BIZTIPS.FID);", strWhere);
                    sqlList.Add(strSQL);
                    strSQL =
                       string.Format("DELETE FROM T_BOS_BIZTIPS WHERE {0};", strWhere);
                    sqlList.Add(strSQL);
                    // Feedback rows are pruned by date alone, without the status and preset
                    // conditions applied to tips.
                    strSQL =
                       string.Format("DELETE FROM T_BOS_BIZTIPS_INVE WHERE {0};", strFilter);
                    sqlList.Add(strSQL);
                    //清理多余的子分录和多语言数据
                    strSQL = "DELETE FROM T_BOS_BIZTIPS_ENTRY_L " +
                        "WHERE NOT EXISTS (SELECT FENTRYID FROM T_BOS_BIZTIPS_ENTRY B WHERE T_BOS_BIZTIPS_ENTRY_L.FENTRYID=B.FENTRYID);";
                    sqlList.Add(strSQL);
                    strSQL =
                       "DELETE FROM T_BOS_BIZTIPS_ENTRY " +
                                        "WHERE NOT EXISTS (SELECT FID FROM T_BOS_BIZTIPS " +
                                        "WHERE T_BOS_BIZTIPS_ENTRY.FID=T_BOS_BIZTIPS.FID);";
                    sqlList.Add(strSQL);
                    strSQL =
                        "DELETE FROM T_BOS_BIZTIPS_L " +
                                        "WHERE NOT EXISTS (SELECT FID FROM T_BOS_BIZTIPS " +
                                        "WHERE T_BOS_BIZTIPS_L.FID=T_BOS_BIZTIPS.FID);";
                    sqlList.Add(strSQL);
                    StringBuilder sb = new StringBuilder();
                    // Each statement runs in its own Execute call. An exception stops the
                    // remaining statements, is only logged, and the method still returns true.
                    for (int i = 0; i < sqlList.Count; i++)
                    {
                        string sSQL = sqlList[i];
                        sb.AppendLine(sSQL);
                        DBUtils.Execute(ctx, sSQL);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info("BOS", string.Format("{0} is missing! {1}","BOS_BIZTIPS", ex.Message));
            }
            return ret;
        }
    }
}
