/*
 * Persists per-user form state in three tables: layout strings in T_BAS_FormParameter and
 * T_BAS_FORMVIEWPARA, and keyed XML parameter objects and scheme ids in T_BAS_UserParameter.
 * Writes either check for an existing row and then update or insert, or delete and then re-insert,
 * mostly inside a KDTransactionScope. Reads of sizes, parameter objects and XML go through a cache
 * region from UserParameterUtils, scoped by ctx.GetDBCacheKey(), and several write paths set or
 * clear the matching keys afterwards. The DynamicObject loader falls back from a user's row to a
 * shared row stored under user id -100, and records that fallback with an "_EMPTY" marker key.
 * Next-entry scheme ids use key NextEntrySchemeId and a separate cache keyed
 * "SchemeId:{userId}:{formId}".
 */
using Kingdee.BOS;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.GlobalProperty;
using Kingdee.BOS.Core.Objects.BillUserParameter;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Core.DefaultValueService;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 用户参数（布局、二开参数）
    /// </summary>
    public class UserParameterService : IUserParameterService
    {
        /// <summary>
        /// Form ids whose window size is neither saved nor loaded; SaveFormParaSetting and
        /// LoadFormParaSetting both check this list first, so an id listed here always gets null on
        /// load and is ignored on save.
        /// </summary>
        private static readonly List<string> DenySaveFormSizeList = new List<string>() { "BOS_FORMGROUP" };

        #region 布局存储

        /// <summary>
        /// Stores the per-form layout string for ctx.UserId in T_BAS_FormParameter, keyed by
        /// parameterObjId and user. It reads the stored value first so that ConvertClientSetting
        /// can combine the old and incoming content before the write.
        /// </summary>
        public virtual void SaveFormParameter(Context ctx, string parameterObjId, string sContent)
        {
            // An empty string comes back when the user has no row yet, so the conversion also
            // receives "" on the first save.
            string clientContent = LoadFormParameter(ctx, parameterObjId);
            // 格式化布局参数
            sContent = UserFormParameterUtil.ConvertClientSetting(ctx, clientContent, sContent);

            #region 处理参数并保存

            // The same three parameters serve both the UPDATE and the INSERT below, because both
            // statements use the same names.
            var parametersList = new List<SqlParam>()
            {
                new SqlParam("@FParas",DbType.String, sContent)
                ,new SqlParam("@FParaObjId",DbType.AnsiString, parameterObjId)
                ,new SqlParam("@FUserId",DbType.Int64, ctx.UserId)
            };
            // The existence check and the write share one transaction scope, so the choice between
            // UPDATE and INSERT is made and applied as one unit; nothing is kept unless Complete
            // is reached.
            using (var trans = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                if (this.IsFormParameterExists(ctx, parameterObjId))
                {
                    DBUtils.Execute(ctx, "UPDATE T_BAS_FormParameter SET FParas=@FParas WHERE FParaObjId = @FParaObjId AND FUserId =@FUserId", parametersList);
                }
                else
                {
                    DBUtils.Execute(ctx, "INSERT INTO T_BAS_FormParameter (FParas,FParaObjId, FUserId) VALUES (@FParas, @FParaObjId,  @FUserId)", parametersList);
                }
                trans.Complete();
            }

            #endregion
        }

        /// <summary>
        /// Returns true when at least one row exists for this parameter object id and ctx.UserId.
        /// ExecuteScalar falls back to the supplied 0 when no row comes back, and 0 maps to false.
        /// </summary>
        private bool IsFormParameterExists(Context ctx, string parameterObjId)
        {
            var fParaObjId = new SqlParam("@FParaObjId",DbType.AnsiString, parameterObjId);
            var fUserId = new SqlParam("@FUserId",DbType.Int64, ctx.UserId);
            string sql = "SELECT 1 FROM T_BAS_FormParameter WHERE FParaObjId = @FParaObjId AND FUserId =@FUserId";
            return DBUtils.ExecuteScalar<int>(ctx, sql, 0,new SqlParam[] {fParaObjId,fUserId }) > 0;
        }

        /// <summary>
        /// Counts a size as changed only when there is no earlier setting, or when height or width
        /// moved by more than one unit. Example: stored 800x600 against 801x600 is unchanged;
        /// 802x600 is changed.
        /// </summary>
        private bool IsSettingChanged(FormParaSetting orginal, FormParaSetting current)
        {
            if (orginal == null)
                return true;
            if (Math.Abs(orginal.Heigth - current.Heigth) > 1)
                return true;
            if (Math.Abs(orginal.Width - current.Width) > 1)
                return true;
            return false;
        }

        /// <summary>
        /// Returns true only when the metadata loads as a FormMetadata whose ModelTypeId equals
        /// 400; any other type or a null load gives false.
        /// </summary>
        private bool IsBaseDataModelType(Context ctx, string formId)
        {
            MetaDataService metadataService = new MetaDataService();
            if (!(metadataService.Load(ctx, formId, true) is Kingdee.BOS.Core.Metadata.FormMetadata loadedMeta) ||
                loadedMeta.ModelTypeId != 400)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Saves a form's window size as JSON for the current user, but only for mobile, PDA and
        /// portal clients, and only when the size really changed. After the database write the
        /// cache entry is replaced with the new setting, so LoadFormParaSetting returns it without
        /// a query.
        /// </summary>
        public void SaveFormParaSetting(Context ctx, FormParaSetting setting)
        {
            // A null setting, a blank form id or a non-positive width or height is dropped without
            // error; sizes of zero or less are never stored.
            if (setting == null || string.IsNullOrWhiteSpace(setting.FormId))
                return;
            if (setting.Width <= 0 || setting.Heigth <= 0)
                return;
            if (DenySaveFormSizeList.Contains(setting.FormId))
                return;
            // The stored value, read through the cache when possible, is compared with the new one
            // so that unchanged sizes cause no write.
            FormParaSetting original = this.LoadFormParaSetting(ctx, setting.FormId);
            if (!IsSettingChanged(original, setting))
                return;
            // Mobile and PDA share slot 1, portal uses its own enum value, and every other client
            // type leaves the method. The same mapping appears in LoadFormParaSetting, and both
            // must stay in step or saved sizes will not be found.
            int clientType;
            if (ctx.ClientType == ClientType.Mobile || ctx.ClientType == ClientType.Pda)
            {
                clientType = 1;
            }
            else if (ctx.ClientType == ClientType.Portal)
            {
                clientType = (int)ctx.ClientType;
            }
            else
            {
                return;
            }
            // Example: a mobile client and form id FORM_A give the row key "ParaSetting_1_FORM_A"
            // in T_BAS_FormParameter.
            var paraObjectId = $"ParaSetting_{clientType}_{setting.FormId}";
            string parasJson = string.Empty;
            try
            {
                // A serialization failure abandons the save without touching the database or the
                // cache.
                parasJson = JsonConvert.SerializeObject(setting);
            }
            catch (Exception)
            {
                return;
            }

            // 处理参数并保存
            var parametersList = new List<SqlParam>() {
                new SqlParam( "@FParas", DbType.String, parasJson),
                new SqlParam( "@FParaObjId", DbType.AnsiString, paraObjectId),
                new SqlParam( "@FUserId", DbType.Int64, ctx.UserId)
            };
            // Database and cache errors are swallowed here, so the caller never learns whether the
            // size was saved.
            try
            {
                using (var trans = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    if (this.IsFormParameterExists(ctx, paraObjectId))
                    {
                        DBUtils.Execute(ctx, "UPDATE T_BAS_FormParameter SET FParas=@FParas WHERE FParaObjId = @FParaObjId AND FUserId = @FUserId", parametersList);
                    }
                    else
                    {
                        DBUtils.Execute(ctx, "INSERT INTO T_BAS_FormParameter (FParas,FParaObjId, FUserId) VALUES (@FParas, @FParaObjId, @FUserId)", parametersList);
                    }
                    trans.Complete();
                }

                // The cache is set only after the transaction completes, so a failed write leaves
                // the earlier cached value in place.
                var cacheKey = UserParameterUtils.GetFormSetingParaCacheKey(ctx.UserId, paraObjectId);
                var cacheRegion = UserParameterUtils.RuturnUserParameterRegion();
                var cacheManager = KCacheManagerFactory.Instance.GetCacheManager(cacheRegion, ctx.GetDBCacheKey());
                cacheManager.Set<FormParaSetting>(cacheKey, setting);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the saved window size for the current user and client type, or null when the
        /// form is in the deny list, the client type is not handled, no row exists, or the JSON
        /// cannot be parsed. A cache hit skips the database.
        /// </summary>
        public FormParaSetting LoadFormParaSetting(Context ctx, string formId)
        {
            if (DenySaveFormSizeList.Contains(formId))
                return null;
            int clientType;
            // This client-type mapping must match SaveFormParaSetting exactly, otherwise the key
            // built below will not match the saved row.
            if (ctx.ClientType == ClientType.Mobile || ctx.ClientType == ClientType.Pda)
            {
                clientType = 1;
            }
            else if (ctx.ClientType == ClientType.Portal)
            {
                clientType = (int)ctx.ClientType;
            }
            else
            {
                return null;
            }
            var paraObjectId = $"ParaSetting_{clientType}_{formId}";
            var cacheKey = UserParameterUtils.GetFormSetingParaCacheKey(ctx.UserId, paraObjectId);
            var cacheRegion = UserParameterUtils.RuturnUserParameterRegion();
            var cacheManager = KCacheManagerFactory.Instance.GetCacheManager(cacheRegion, ctx.GetDBCacheKey());
            // The cached value is used only when it is a FormParaSetting; anything else falls
            // through to the database read.
            var cacheValue = cacheManager.Get(cacheKey) as FormParaSetting;
            if (cacheValue != null)
            {
                return cacheValue;
            }
            string paraString = "";
            // 组装SELECT语句
            string strSelectSql = string.Format(@"SELECT FParas FROM {0} WHERE FParaObjId = @FParaObjId  AND FUserId = @FUserId", "T_BAS_FormParameter");
            List<SqlParam> sqlParameters = new List<SqlParam>(){
                new SqlParam("@FParaObjId", KDDbType.AnsiString, paraObjectId),
                new SqlParam("@FUserId", KDDbType.Int64, ctx.UserId)};
            // 执行SqlDataReader
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSelectSql, sqlParameters))
            {
                // Only the first matching row is read; paraString stays "" when no row exists.
                if (reader.Read())
                {
                    paraString = reader.GetString(0);
                }

                reader.Close();
            }

            // Only a non-null parse result is cached, so a missing or unreadable row leads to a
            // fresh database query on every call.
            FormParaSetting invokeResult = null;
            try
            {
                 invokeResult = JsonConvert.DeserializeObject<FormParaSetting>(paraString);
                if (invokeResult != null)
                {
                    cacheManager.Set(cacheKey, invokeResult);
                }
            }
            catch (Exception)
            {
            }
            return invokeResult;
        }

        /// <summary>
        /// 保存列表布局
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="layoutId"></param>
        /// <param name="sContent"></param>
        public virtual void SaveFormParameter(Context ctx, string parameterObjId, string layoutId, string sContent)
        {
            // Saves a list layout per user and per layout id in T_BAS_FORMVIEWPARA. The current
            // content is first read through the three-argument LoadFormParameter, which may return
            // the per-form layout or "" depending on the bill parameters, and that value is
            // combined with the incoming content.
            string clientContent = LoadFormParameter(ctx, parameterObjId, layoutId);
            // 格式化布局参数
            sContent = UserFormParameterUtil.ConvertClientSetting(ctx, clientContent, sContent);
            var pObjIdPara = new SqlParam("@FParaObjId", KDDbType.AnsiString, parameterObjId);
            var userIdPara = new SqlParam("@FUserId", KDDbType.Int64, ctx.UserId);
            var paraPara = new SqlParam("@FParas", KDDbType.String, sContent);
            var viewIdPara = new SqlParam("@FViewId", KDDbType.String, layoutId);
            // The batch deletes any existing row for this object, user and layout id and then
            // inserts a new one, so each such combination ends with a single row. The new FID is
            // computed in SQL as the current maximum FID plus one, starting at 1 for an empty
            // table.
            var listSqlObj = new List<SqlObject>();
            // 修改前先删除
            listSqlObj.Add(new SqlObject(@"DELETE FROM T_BAS_FORMVIEWPARA WHERE FParaObjId = @FParaObjId AND FUserId =@FUserId AND FVIEWID = @FViewId", new List<SqlParam>() { pObjIdPara, userIdPara, viewIdPara}));
            //修改后插入
            listSqlObj.Add(new SqlObject(@"INSERT INTO T_BAS_FORMVIEWPARA (FID, FParas,FParaObjId, FUserId,FVIEWID) 
                        VALUES ((SELECT (ISNULL(MAX(FID), 0) + 1) FROM T_BAS_FORMVIEWPARA), @FParas, @FParaObjId, @FUserId,@FViewId)", new List<SqlParam>() { paraPara, pObjIdPara, userIdPara, viewIdPara }));

            #region 处理参数并保存
            // Delete and insert share one transaction, so the old row is never lost without the
            // new one being written.
            using (var trans = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                DBUtils.ExecuteBatch(ctx, listSqlObj);
                trans.Complete();
            }
            #endregion
        }

        /// <summary>
        /// 获取用户的布局
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="parameterObjId"></param>
        /// <returns></returns>
        public string LoadFormParameter(Context ctx, string parameterObjId)
        {
            // Returns the per-form layout string for ctx.UserId from T_BAS_FormParameter, or ""
            // when there is no row or the stored value is null, empty or whitespace.
            string strXmlFromServerParas = "";

            // 组装SELECT语句
            StringBuilder strSelectSql = new StringBuilder();
            strSelectSql.AppendFormat("SELECT FParas FROM {0}", "T_BAS_FormParameter");
            strSelectSql.Append(" WHERE FParaObjId = @FParaObjId  AND FUserId = @FUserId");

            long userId = ctx.UserId;
            List<SqlParam> sqlParameters = new List<SqlParam>();
            sqlParameters.Add(new SqlParam("@FParaObjId", DbType.AnsiString, parameterObjId));
            sqlParameters.Add(new SqlParam("@FUserId", DbType.Int64, userId));

            // 执行SqlDataReader
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSelectSql.ToString(), sqlParameters))
            {
                if (reader.Read())
                {
                    // GetValue is used rather than GetString, so a database null is checked before
                    // ToString and leads to "" instead of an exception.
                    var paras = reader.GetValue(0);
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(paras))
                    {
                        strXmlFromServerParas = paras.ToString();
                    }
                }
                reader.Close();
            }
            return strXmlFromServerParas;
        }

        /// <summary>
        /// 获取用户的布局
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="layoutId">布局id</param>
        /// <returns></returns>
        public string LoadFormParameter(Context ctx, string parameterObjId, string layoutId)
        {
            // The metadata load and cast happen outside the try block, so an exception here
            // reaches the caller instead of being logged.
            MetaDataService metadataService = new MetaDataService();
            var objFormBusinessInfo = ((FormMetadata)(metadataService.Load(ctx, parameterObjId))).BusinessInfo;
            // Forms without business info, or whose form element type is neither 100 nor 400, use
            // only the per-form layout and never a per-layout one.
            if (objFormBusinessInfo == null || (objFormBusinessInfo.GetForm().ElementType != 100 && objFormBusinessInfo.GetForm().ElementType != 400))
            {
                return LoadFormParameter(ctx, parameterObjId);
            }
            try
            {
                // When the form names no parameter object, the bill user parameter form
                // BOS_BillUserParameter is used to read the layout options.
                string parameterFormId = objFormBusinessInfo.GetForm().ParameterObjectId;
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(parameterFormId))
                {
                    parameterFormId = "BOS_BillUserParameter";
                }

                BusinessInfo info = ((FormMetadata)(metadataService.Load(ctx, parameterFormId))).BusinessInfo;
                // Loads this user's parameter object, through the cache and the shared -100
                // fallback in Load, and reads the FAutoSaveLayout and FCustLayoutByView flags from
                // it.
                DynamicObject parameter = this.Load(ctx, info, ctx.UserId, parameterObjId);
                BillUserParameterView view = new BillUserParameterView(parameter);
                //特定层级自动保存参数，且仅保存布局
                if (!view.FAutoSaveLayout)
                {
                    return string.Empty;
                }

                // With auto-save on, a blank layout id or FCustLayoutByView off means the layout
                // is kept per form, so the per-form table is read; only auto-save together with
                // per-view layouts reaches the per-layout query below.
                if (string.IsNullOrWhiteSpace(layoutId) || (view.FAutoSaveLayout && !view.FCustLayoutByView))
                {
                    return LoadFormParameter(ctx, parameterObjId);
                }

                string paraString = "";

                // 组装SELECT语句
                StringBuilder strSelectSql = new StringBuilder();
                // The per-layout row is matched on object id, user and FVIEWID; "" is returned
                // when the user has not saved this layout yet.
                strSelectSql.AppendFormat("SELECT FParas FROM {0}", "T_BAS_FORMVIEWPARA");
                strSelectSql.Append(" WHERE FParaObjId = @FParaObjId  AND FUserId = @FUserId AND FVIEWID =@FVIEWID");

                long userId = ctx.UserId;
                List<SqlParam> sqlParameters = new List<SqlParam>();
                sqlParameters.Add(new SqlParam("@FParaObjId", KDDbType.AnsiString, parameterObjId));
                sqlParameters.Add(new SqlParam("@FUserId", KDDbType.Int64, userId));
                sqlParameters.Add(new SqlParam("@FVIEWID", KDDbType.String, layoutId));

                // 执行SqlDataReader
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSelectSql.ToString(), sqlParameters))
                {
                    if (reader.Read())
                    {
                        paraString = reader.GetString(0);
                    }

                    reader.Close();
                }
                return paraString;
            }
            catch(Exception ex)
            {

                // 服务实现类代码在调用 ILogService 时请按如下语句初始化LogObject对象
                ILogService logService = ServiceHelper.GetService<ILogService>();

                // Any failure while reading the per-layout layout is written to the log service
                // with the object id, user, layout id and exception message.
                LogObject lgObj = new LogObject()
                {
                    Description = string.Format("FParaObjId = {0}, FUserId={1}, FVIEWID = {2}, errMsg = {3}", parameterObjId, ctx.UserId, layoutId, ex.Message),// 日志描述
                    Environment = OperatingEnvironment.Client,    // 当前操作环境
                    ObjectTypeId = ("BOS_SCHEDULETYPE"),  // 当前操作的业务对象标识
                    OperateName = ("LoadFormParameter"),        // 操作名称
                    pkValue = parameterObjId                 // 本次操作的内码
                };

                logService.WriteLog(ctx, lgObj);
                // After logging, the per-form layout is returned so the caller still gets a usable
                // value.
                return LoadFormParameter(ctx, parameterObjId);
            }

        }
        #endregion

        #region 二开参数

        /// <summary>
        /// 保存动态参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info">元数据</param>
        /// <param name="obj"></param>
        /// <param name="parameterObjId">二开参数元数据标识</param>
        /// <param name="userId">参数用户</param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public virtual bool Save(Context ctx, BusinessInfo info, DynamicObject obj, string parameterObjId, long userId, string sKey = "")
        {
            // Saves a parameter DynamicObject for a user under an optional key through
            // UserParaByKeySave. Null obj or null info throw a KDException with a localized
            // message before anything runs.
            if (obj == null)
            {
                throw new KDException("Save", ResManager.LoadKDString("没有数据需要保存。", "002002030002140", SubSystemType.BOS));
            }
            if (info == null)
            {
                throw new KDException("Save", ResManager.LoadKDString("未定义业务元数据，不能进行保存。", "002002030002143", SubSystemType.BOS));
            }

            // Warnings are not ignored for this save; the option is handed to the save operation
            // through Initialize.
            OperateOption option = OperateOption.Create();
            OperateOptionUtils.SetIgnoreWarning(option, false);

            // The parameter object id, user id and key are set after Initialize and before Excute.
            var userParaByKeySave = new UserParaByKeySave(ctx);
            userParaByKeySave.Initialize(info, "Save", option);
            userParaByKeySave.ParameterObjId = parameterObjId;
            userParaByKeySave.UserId = userId;
            userParaByKeySave.Key = sKey;
            userParaByKeySave.Excute(new DynamicObject[] { obj });
            // Errors thrown by Excute reach the caller; true is returned only when it completes.
            return true;
        }

        /// <summary>
        /// 保存动态参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info">元数据</param>
        /// <param name="obj"></param>
        /// <param name="parameterObjId">二开参数元数据标识</param>
        /// <param name="sId">内码</param>
        /// <param name="userId">参数用户</param>
        /// <returns></returns>
        public virtual string Save(Context ctx, BusinessInfo info, DynamicObject obj, string parameterObjId, string sId,long userId)
        {
            // Saves a parameter DynamicObject by record id through UserParaByIdSave and returns
            // the id reported by that operation. Null obj or info still throw, but any error after
            // these checks is swallowed and "" is returned.
            if (obj == null)
            {
                throw new KDException("Save", ResManager.LoadKDString("没有数据需要保存。", "002002030002140", SubSystemType.BOS));
            }
            if (info == null)
            {
                throw new KDException("Save", ResManager.LoadKDString("未定义业务元数据，不能进行保存。", "002002030002143", SubSystemType.BOS));
            }
            try
            {
                // The operation code comes from the form's own Save operation, not from a fixed
                // "Save" string as in the key-based overload.
                FormOperation saveOp = info.GetForm().GetOperation("Save");
                OperateOption option = OperateOption.Create();
                OperateOptionUtils.SetIgnoreWarning(option, false);

                var userParaByKeySave = new UserParaByIdSave(ctx);
                userParaByKeySave.Initialize(info, saveOp.Operation, option);
                userParaByKeySave.ParameterObjId = parameterObjId;
                userParaByKeySave.UserId = userId;
                userParaByKeySave.Id = sId;
                userParaByKeySave.Excute(new DynamicObject[] { obj });
                // Callers can tell failure from success only by the empty string returned by the
                // catch block below.
                return userParaByKeySave.ReturnId;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 取基本的更新操作SqlObject
        /// </summary>
        /// <param name="parameterObjId"></param>
        /// <param name="userId"></param>
        /// <param name="xml"></param>
        /// <param name="sKey"></param>
        /// <param name="bFormatXml">是否增加头行尾行标记</param>
        /// <returns></returns>
        internal List<SqlObject> GetSaveSqlObject(string parameterObjId, long userId, string xml, string sKey = "", bool bFormatXml = true)
        {
            // Builds the delete-then-insert SQL for one user's parameter row in
            // T_BAS_UserParameter. The delete runs first in the list, so executing the list in
            // order replaces the row instead of adding a duplicate.
            List<SqlObject> sqlObjs = new List<SqlObject>();
            var pObjIdPara = new SqlParam("@FParameterObjId", DbType.AnsiString, parameterObjId);
            var userIdPara = new SqlParam("@FUserId", DbType.Int64, userId);
            var keyPara = new SqlParam("@FKey", DbType.AnsiString, sKey);
            // With bFormatXml true the XML is wrapped in a Root element. Example: "<A>1</A>" is
            // stored as "<Root><A>1</A></Root>"; the string Load later strips these Root tags
            // again.
            var paraPara = new SqlParam("@FParameters", DbType.Xml, bFormatXml ? string.Format("<Root>{0}</Root>", xml) : xml);
            SqlObject delSql;
            // With a key, only that key's row is deleted; with an empty key, every row of this
            // object and user is deleted, whatever its key, before one row with an empty key is
            // inserted.
            if (!string.IsNullOrEmpty(sKey))
            {
                var sqlDel = string.Format("DELETE FROM {0} WHERE FParameterObjId = @FParameterObjId AND FUserId = @FUserId  AND FKey=@FKey", "T_BAS_UserParameter");
                delSql = new SqlObject(sqlDel, new List<SqlParam> { pObjIdPara, userIdPara, keyPara });
            }
            else
            {
                var sqlDel = string.Format("DELETE FROM {0} WHERE FParameterObjId = @FParameterObjId AND FUserId = @FUserId ", "T_BAS_UserParameter");
                delSql = new SqlObject(sqlDel, new List<SqlParam> { pObjIdPara, userIdPara});
            }

            sqlObjs.Add(delSql);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("INSERT INTO {0} (FId, FParameterObjId, FUserId,FParameters,FKey) ", "T_BAS_UserParameter"));
            sb.AppendLine(" Values(@FId,@FParameterObjId,@FUserId,@FParameters,@FKey) ");
            // Each insert gets a new sequential GUID as its FId, so ids from earlier saves are not
            // reused.
            var idPara = new SqlParam("@FId", DbType.AnsiString, SequentialGuid.NewGuid().ToString());
            SqlObject insertSql = new SqlObject(sb.ToString(), new List<SqlParam> { idPara, pObjIdPara, userIdPara, paraPara, keyPara });
            sqlObjs.Add(insertSql);
            return sqlObjs;
        }

        /// <summary>
        /// 通用的保存用户自定义参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="userId"></param>
        /// <param name="xml"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public virtual bool Save(Context ctx, string parameterObjId, long userId, string xml, string sKey = "", bool bFormatXml = true)
        {
            // Writes a user's parameter XML with delete-then-insert and then clears that user's
            // cache keys. Any exception is logged and turned into false.
            try
            {
                List<SqlObject> sqlObjs = this.GetSaveSqlObject(parameterObjId, userId, xml, sKey, bFormatXml);

                DBUtils.ExecuteBatch(ctx, sqlObjs);
                // The object key, its "_EMPTY" marker and the XML key are cleared, so the next
                // Load, LoadXml or typed load reads the new row from the database.
                List<string> cacheKeyList = this.GetCacheKeyList(parameterObjId, userId, sKey);
                BusinessDataService service = new BusinessDataService();
                service.ClearCache(UserParameterUtils.RuturnUserParameterRegion(),ctx.GetDBCacheKey(), cacheKeyList);
                return true;
            }
            catch (Exception exc)
            {
                // The batch is not wrapped in a transaction here, so a failure can happen after
                // the delete and before the insert.
                Logger.Error(this.GetType().FullName, "save parameter is error.", exc);
                return false;
            }
        }

        /// <summary>
        /// 修改表单公共配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="parameterObjId"></param>
        public virtual void UpdateUserParameter(Context ctx, BusinessInfo info, string parameterObjId)
        {
            // Pushes the form's global FSHOWFILTERGRID setting into the FIsShowFilter field of
            // every stored "UserParameter" row of this parameter object. It rewrites those rows
            // and then clears the parameter cache for all users and for the shared -100 entry.
            var regionName = UserParameterUtils.RuturnUserParameterRegion();
            string formId = info.GetForm().Id;
            // Reads every user's "UserParameter" row for this object at once, so the whole update
            // works on a snapshot of all users.
            string sql = String.Format("SELECT FUserId,FParameters FROM {0} WHERE FParameterObjId = @FParameterObjId and FKey = @FKey", "T_BAS_UserParameter");
            var paraParameters = new List<SqlParam>()
            {
                new SqlParam("@FParameterObjId", KDDbType.String, parameterObjId),
                new SqlParam("@FKEY", KDDbType.String, "UserParameter")
            };
            // The cache manager is disposed at the end of the using block; it is read below to
            // prefer cached objects over stored XML.
            using (var cache = KCacheManagerFactory.Instance.GetCacheManager(regionName, ctx.GetDBCacheKey()))
            {
                // When no user has a row, the rewrite is skipped and only the cache clearing at
                // the end runs.
                DynamicObjectCollection origPrintPrameter = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, paraParameters.ToArray());
                if (origPrintPrameter != null && origPrintPrameter.Count > 0)
                {
                    // 存储用户指定用户参数Xml用
                    Dictionary<long, string> userXml = new Dictionary<long, string>();
                    // The serializer is built once and reused for every user; it writes
                    // non-database properties too and formats values with the CHS culture.
                    DynamicObjectDcxmlBinder binder = new DynamicObjectDcxmlBinder(info);
                    CultureInfo cultureInfo = new CultureInfo(LocaleIds.CHS);
                    binder.OnlyDbProperty = false;
                    binder.Culture = cultureInfo;
                    DcxmlSerializer serializer = new DcxmlSerializer(binder);
                    serializer.ColloctionIgnorePKValue = true;

                    // The global value is read once; a missing row gives the fallback '0', which
                    // counts as off, and only '1' turns the quick filter on.
                    string sqlSetting = string.Format("select FSHOWFILTERGRID from {0} where fformid = @FFormId", "T_BAS_BillGlobalParameter");
                    var parasSetting = new List<SqlParam>()
                    {
                         new SqlParam ("@FFormId", KDDbType.String, parameterObjId)
                    };

                    var showQuickFilterSettingVal = DBUtils.ExecuteScalar<char>(ctx, sqlSetting, '0', parasSetting.ToArray());
                    bool showQuickFilterSetting = showQuickFilterSettingVal == '1';

                    // 先处理已经有用户参数数据的情况；
                    foreach (DynamicObject obj in origPrintPrameter)
                    {
                        // For each user a cached object wins over the stored XML; an empty stored
                        // value is rebuilt from default values; otherwise the XML is parsed. In
                        // each case the flag is set, and the result is serialized once per user.
                        long userId = long.Parse(obj["FUserId"].ToString());
                        var cacheKey = UserParameterUtils.ReturnUserParameterCacheKey(userId, formId, parameterObjId, "UserParameter");

                        // The cached object is changed in place, so it carries the new flag even
                        // before the cache is cleared below.
                        DynamicObject orginalObj = cache.Get(cacheKey) as DynamicObject;
                        if (orginalObj != null)
                        {
                            if (orginalObj.DynamicObjectType.Properties.Contains("FIsShowFilter"))
                            {
                                orginalObj["FIsShowFilter"] = showQuickFilterSetting;
                                if (!userXml.ContainsKey(userId))
                                {
                                    userXml[userId] = serializer.SerializeToString(orginalObj);
                                }
                            }
                            continue;
                        }
                        // An empty or whitespace value has nothing to parse, so a fresh default
                        // object from ReturnParameter takes its place.
                        string userParameter = obj["FParameters"].ToString();
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(userParameter))
                        {
                            orginalObj = this.ReturnParameter(ctx, info, userId, parameterObjId, "UserParameter");
                            if (orginalObj.DynamicObjectType.Properties.Contains("FIsShowFilter"))
                            {
                                orginalObj["FIsShowFilter"] = showQuickFilterSetting;
                                if (!userXml.ContainsKey(userId))
                                {
                                    userXml[userId] = serializer.SerializeToString(orginalObj);
                                }
                            }
                            continue;
                        }

                        // The ContainsKey check keeps the first value when a user appears in more
                        // than one row, so each user ends up with a single rewritten row.
                        if (!userXml.ContainsKey(userId))
                        {
                            if (ctx.DatabaseType != DatabaseType.MS_SQL_Server && DatabaseType.MS_SQL_Server_Inner != ctx.DatabaseType)
                            {
                                // XML前加Root根节点
                                userParameter = StringUtils.FixedOrcalXMLString(userParameter);
                            }
                            orginalObj = (DynamicObject)serializer.DeserializeFromString(userParameter);
                            if (orginalObj.DynamicObjectType.Properties.Contains("FIsShowFilter"))
                            {
                                orginalObj["FIsShowFilter"] = showQuickFilterSetting;
                                userXml[userId] = serializer.SerializeToString(orginalObj);
                            }
                        }
                    }

                    // Objects without an FIsShowFilter property never add an entry, so when none
                    // do, no row is deleted or inserted.
                    if (userXml != null && userXml.Count > 0)
                    {
                        // The batch first deletes every "UserParameter" row of this object and
                        // then inserts one row per collected user. Users whose object had no
                        // FIsShowFilter property get no new row.
                        List<SqlObject> listSql = new List<SqlObject>();
                        // 修改前先删除
                        StringBuilder sbSelectRow = new StringBuilder();
                        sbSelectRow.Append(@"DELETE FROM T_BAS_UserParameter");

                        sbSelectRow.Append(" WHERE FParameterObjId = @FParameterObjId and FKey = @FKey");

                        List<SqlParam> sqlParamsSelectRow = new List<SqlParam>();
                        sqlParamsSelectRow.Add(new SqlParam("@FParameterObjId", KDDbType.String, parameterObjId));
                        sqlParamsSelectRow.Add(new SqlParam("@FKey", KDDbType.String, "UserParameter"));

                        listSql.Add(new SqlObject(sbSelectRow.ToString(), sqlParamsSelectRow));

                        // 独立出来，单独更新，以让出Select的Lock资源
                        foreach (KeyValuePair<long, string> item in userXml)
                        {
                            // Each inserted row gets a new sequential GUID; the XML is passed as
                            // an Xml parameter without a Root wrapper.
                            StringBuilder sbSqlInsert = new StringBuilder();
                            sbSqlInsert.Append("INSERT INTO T_BAS_UserParameter (FId, FParameterObjId, FUserId,FParameters,FKEY) ");
                            sbSqlInsert.Append("  VALUES (@FId, @FParameterObjId, @FUserId,  @FParameters,@FKEY)");

                            List<SqlParam> sqlParamsInsert = new List<SqlParam>();
                            sqlParamsInsert.Add(new SqlParam("@FId", KDDbType.String, SequentialGuid.NewGuid().ToString()));
                            sqlParamsInsert.Add(new SqlParam("@FParameterObjId", KDDbType.String, parameterObjId));
                            sqlParamsInsert.Add(new SqlParam("@FUserId", KDDbType.Int64, item.Key));
                            sqlParamsInsert.Add(new SqlParam("@FParameters", KDDbType.Xml, item.Value));
                            sqlParamsInsert.Add(new SqlParam("@FKEY", KDDbType.String, "UserParameter"));

                            listSql.Add(new SqlObject(sbSqlInsert.ToString(), sqlParamsInsert));
                        }

                        // The delete and inserts run as a single batch and without a transaction
                        // scope.
                        DBUtils.ExecuteBatch(ctx, listSql);
                    }
                }

                // 取系统所有用户ID，l清理缓存
                string sqlSelectUser = "select FUserId from t_sec_user";

                // Every user id in t_sec_user is read so that no user keeps a cached object with
                // the old flag.
                var listUserId = DBUtils.ExecuteEnumerable(ctx, sqlSelectUser).Select(p => DBReaderUtils.GetValue<long>(p, "FUserId")).ToList();
                var listCacheKey = new List<string>();
                // 添加一个临时用户来清理公共参数缓存
                listUserId.Add(-100);
                // Each user, -100 included, gets both the object key and its "_EMPTY" marker
                // cleared, so the next Load rechecks whether the user has a row of their own.
                foreach (var item in listUserId)
                {
                    var cacheKey = UserParameterUtils.ReturnUserParameterCacheKey(item, formId, parameterObjId, "UserParameter");
                    listCacheKey.Add(cacheKey);
                    listCacheKey.Add(cacheKey + "_EMPTY");
                }

                var service = new BusinessDataService();
                service.ClearCache(regionName, ctx.GetDBCacheKey(), listCacheKey);
            }
        }

        /// <summary>
        /// 从缓存中获取，没有则构建一个DynamicObject
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="userId"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public DynamicObject Load(Context ctx, BusinessInfo info, long userId, string parameterObjId, string sKey = "UserParameter")
        {
            // Returns a user's parameter object for a form, trying the cache first, then the
            // user's row, then the shared row under user id -100, and finally a default object.
            // The "_EMPTY" marker records that a user has no row of their own, so later calls go
            // straight to the shared cached object.
            var cacheKey = UserParameterUtils.ReturnUserParameterCacheKey(userId, info.GetForm().Id, parameterObjId, sKey);
            var commCacheKey = UserParameterUtils.ReturnUserParameterCacheKey(-100, info.GetForm().Id, parameterObjId, sKey);
            var cache = KCacheManagerFactory.Instance.GetCacheManager(UserParameterUtils.RuturnUserParameterRegion(),ctx.GetDBCacheKey());
            // When the marker says "EMPTY", only the shared -100 cache entry is used; the user's
            // own key is not consulted.
            var emptyCache = cache.Get(cacheKey + "_EMPTY");
            if (emptyCache != null && emptyCache.ToString() == "EMPTY")
            {
                var commCachedValue = cache.Get(commCacheKey) as DynamicObject;
                // A cached object is returned only when its type equals the current metadata type,
                // so a changed form definition makes the cache miss and reloads from the database.
                if (commCachedValue != null && commCachedValue.DynamicObjectType == info.GetDynamicObjectType())
                {
                    return commCachedValue;
                }
            }
            else
            {
                var cachedValue = cache.Get(cacheKey) as DynamicObject;
                if (cachedValue != null && cachedValue.DynamicObjectType == info.GetDynamicObjectType())
                {
                    return cachedValue;
                }
            }

            // bEmpty records that the shared row is being used, which decides below whether the
            // result is cached under the shared key or the user's key.
            bool bEmpty = false;
            object paramObj = this.GetParamerXML(ctx, userId, parameterObjId, sKey);
            // The fallback to -100 applies only to the "UserParameter" key and positive user ids;
            // other keys and user ids get no shared row.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(paramObj) && sKey == "UserParameter" && userId > 0)
            {
                //用户参数缓存清空情况
                bEmpty = true;
                cache.Put(cacheKey + "_EMPTY", "EMPTY");
                paramObj = this.GetParamerXML(ctx, -100, parameterObjId, sKey);
            }
            // When neither the user nor the shared row has XML, a default object is built and
            // cached under the user's own key.
            if (ObjectUtils.IsNullOrEmpty(paramObj))
            {
                var newParameter = this.ReturnParameter(ctx, info, userId, parameterObjId, sKey);

                // 构造出来的用户参数显示值需要根据全局参数重构
                if (newParameter.DynamicObjectType.Properties.ContainsKey("FIsShowFilter"))
                {
                    // A newly built object starts with FIsShowFilter set only when the form's
                    // global setting returns '1'; a missing row leaves the default value
                    // unchanged.
                    string sqlSetting = $@"select FSHOWFILTERGRID from t_BAS_BillGlobalParameter where fformid = @FFormId";
                    var parasSetting = new List<SqlParam>()
                    {
                         new SqlParam ("@FFormId", KDDbType.String, parameterObjId)
                    };

                    var showQuickFilterSettingVal = DBUtils.ExecuteScalar<object>(ctx, sqlSetting, null, parasSetting.ToArray());
                    if (showQuickFilterSettingVal != null && Convert.ToChar(showQuickFilterSettingVal) == '1')
                    {
                        newParameter["FIsShowFilter"] = true;
                    }                    
                }
                cache.Put(cacheKey, newParameter);
                return newParameter;
            }

            string strParaXML = paramObj.ToString();
            // For databases other than the two SQL Server types the stored text is repaired with
            // FixedOrcalXMLString before it is parsed.
            if (ctx.DatabaseType != DatabaseType.MS_SQL_Server && DatabaseType.MS_SQL_Server_Inner != ctx.DatabaseType)
            {
                // XML前加Root根节点
                strParaXML = StringUtils.FixedOrcalXMLString(strParaXML);
            }
            // Deserialization uses the CHS culture and ignores primary key values of collection
            // rows.
            DynamicObjectDcxmlBinder binder = new DynamicObjectDcxmlBinder(info);
            DcxmlSerializer serializer = new DcxmlSerializer(binder);
            serializer.ColloctionIgnorePKValue = true;
            CultureInfo cultureInfo = new CultureInfo(LocaleIds.CHS);
            binder.Culture = cultureInfo;
            DynamicObject obj = (DynamicObject)serializer.DeserializeFromString(strParaXML);
            // Referenced objects are loaded into the parsed object before it is cached, so cached
            // copies already carry them.
            GetDynamicObject(ctx, obj);
            // Shared data goes under the -100 key so every user without a row can reuse it; a
            // user's own data goes under that user's key.
            if (bEmpty)
            {
                cache.Put(commCacheKey, obj);
            }
            else
            {
                cache.Put(cacheKey, obj);
            }
            return obj;
        }

        /// <summary>
        /// 从数据库中获取
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userId"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        private string GetParamerXML(Context ctx, long userId, string parameterObjId, string sKey)
        {
            // Returns the stored parameter XML for one user and object, adding the key filter only
            // when sKey is non-empty. A null, empty or whitespace value gives "".
            string sql = String.Format("SELECT FParameters FROM {0} WHERE FParameterObjId = @FParameterObjId   AND FUserId=@FUserId", "T_BAS_UserParameter");
            List<SqlParam> paraParameters = new List<SqlParam>()
                {
                    new SqlParam("@FParameterObjId", KDDbType.AnsiString, parameterObjId),
                    new SqlParam("@FUserId", KDDbType.Int64, userId)
                };
            // With an empty sKey the query matches rows of any key; ExecuteScalar then returns the
            // first row's value.
            if (sKey.Length > 0)
            {
                sql += " AND FKEY=@FKEY";
                paraParameters.Add(new SqlParam("@FKEY", KDDbType.AnsiString, sKey));
            }
            object Obj = DBUtils.ExecuteScalar<object>(ctx, sql, null, paraParameters.ToArray());
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(Obj))
            {
                return Obj.ToString();
            }
            return "";
        }

        /// <summary>
        /// 根据表单的默认视图返回一个默认的参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="userId"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        private DynamicObject ReturnParameter(Context ctx, BusinessInfo info, long userId, string parameterObjId, string sKey)
        {
            // Builds a new parameter object filled with default values: the default value
            // calculator is created by type name, and the model proxy runs the init-create-end
            // sequence. The proxy is disposed after the data object is returned.
            Type defaultValueCalculatorType = TypesContainer.GetOrRegister("Kingdee.BOS.Business.DynamicForm.DefaultValue.DefaultValueCalculator,Kingdee.BOS.Business.DynamicForm");
            using (DynamicFormModelProxy viewModel = DynamicFormModelHelper.CreateModelProxy(ctx, info, (IDefaultValueCalculator)Activator.CreateInstance(defaultValueCalculatorType)))
            {
                // CreateNewData runs between BeginIniti and EndIniti, so default values are
                // applied while the model is in its initialization phase.
                viewModel.BeginIniti();
                viewModel.CreateNewData();
                viewModel.EndIniti();
                return viewModel.DataObject;
            }
        }

        /// <summary>
        /// 取出二开参数XML
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="userId"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public string Load(Context ctx, string parameterObjId, long userId, string sKey = "")
        {
            // Returns a user's parameter XML with the Root wrapper removed and whitespace trimmed,
            // caching the result, including an empty result, under the key from
            // UserParameterUtils.
            string cacheKey = UserParameterUtils.ReturnUserParameterCacheKey(userId, parameterObjId, sKey);
            var cache = KCacheManagerFactory.Instance.GetCacheManager(UserParameterUtils.RuturnUserParameterRegion(), ctx.GetDBCacheKey());
            // An empty string is cached when no row exists, and being non-null it counts as a hit,
            // so later calls return "" without querying until the key is cleared.
            var cachedValue = cache.Get<string>(cacheKey);
            if (cachedValue != null)
            {
                return cachedValue;
            }
            string c = string.Empty;
            string sql = String.Format("SELECT FParameters FROM {0} WHERE FParameterObjId = @FParameterObjId AND FUserId = @UserId", "T_BAS_UserParameter");
            List<SqlParam> paraParameters = new List<SqlParam>()
                {
                    new SqlParam("@FParameterObjId", DbType.AnsiString, parameterObjId),
                    new SqlParam("@UserId", DbType.Int64, userId)
                };
            if (sKey.Length > 0)
            {
                sql += " AND FKEY=@FKey";
                paraParameters.Add(new SqlParam("@FKey", DbType.AnsiString, sKey));
            }
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paraParameters))
            {
                if (reader.Read())
                {
                    c = DBReaderUtils.GetString(reader, "FParameters");
                }
                reader.Close();
            }
            // Both a missing row and an empty stored value are treated as no data.
            if (string.IsNullOrEmpty(c))
            {
                cache.Set(cacheKey, string.Empty);
                return String.Empty;
            }
            if (ctx.DatabaseType != DatabaseType.MS_SQL_Server && DatabaseType.MS_SQL_Server_Inner != ctx.DatabaseType)
            {
                c = StringUtils.FixedOrcalXMLString(c);
            }
            // Every Root tag anywhere in the text is removed. Example: "<Root><A>1</A></Root>"
            // becomes "<A>1</A>", matching what GetSaveSqlObject wrapped.
            c = c.Replace("<Root>", "").Replace("</Root>", "");
            cache.Set(cacheKey, c.Trim());
            return c.Trim();
        }

        /// <summary>
        /// 取出二开参数XML
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="parameterObjId"></param>
        /// <param name="userId"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public string LoadXml(Context ctx, string parameterObjId, long userId, string sKey = "")
        {
            // Same lookup as the string Load but keeps the Root wrapper and uses a separate XML
            // cache key, so both forms can be cached at once.
            string cacheKey = UserParameterUtils.ReturnUserParameterXmlCacheKey(userId, parameterObjId, sKey);
            var cache = KCacheManagerFactory.Instance.GetCacheManager(UserParameterUtils.RuturnUserParameterRegion(), ctx.GetDBCacheKey());
            var cachedValue = cache.Get<string>(cacheKey);
            if (cachedValue != null)
            {
                return cachedValue;
            }
            string c = string.Empty;
            string sql = String.Format("SELECT FParameters FROM {0} WHERE FParameterObjId = @FParameterObjId AND FUserId = @UserId", "T_BAS_UserParameter");
            List<SqlParam> paraParameters = new List<SqlParam>()
                {
                    new SqlParam("@FParameterObjId", DbType.AnsiString, parameterObjId),
                    new SqlParam("@UserId", DbType.Int64, userId)
                };
            if (sKey.Length > 0)
            {
                sql += " AND FKEY=@FKey";
                paraParameters.Add(new SqlParam("@FKey", DbType.AnsiString, sKey));
            }
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paraParameters))
            {
                if (reader.Read())
                {
                    c = DBReaderUtils.GetString(reader, "FParameters");
                }
                reader.Close();
            }
            if (string.IsNullOrEmpty(c))
            {
                cache.Set(cacheKey, string.Empty);
                return String.Empty;
            }
            if (ctx.DatabaseType != DatabaseType.MS_SQL_Server && DatabaseType.MS_SQL_Server_Inner != ctx.DatabaseType)
            {
                c = StringUtils.FixedOrcalXMLString(c);
            }
            cache.Set(cacheKey, c.Trim());
            return c.Trim();
        }

        /// <summary>
        /// 删除单表用户配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="parameterObjId">User/Person</param>
        /// <param name="userId"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public virtual void Delete(Context ctx, string parameterObjId, long userId, string sKey = "")
        {
            // Deletes a user's parameter rows for an object, every key when sKey is empty or only
            // the given key otherwise, then clears three cache keys for that user.
            string sql = String.Format("DELETE {0} WHERE FParameterObjId = @FParameterObjId AND FUserId = @UserId", "T_BAS_UserParameter");
            List<SqlParam> tmpParas = new List<SqlParam>()
                {
                    new SqlParam("@FParameterObjId", DbType.AnsiString, parameterObjId)
                    ,new SqlParam("@UserId", DbType.Int64, userId)
                };
            if (sKey.Length > 0)
            {
                sql += " AND FKEY=@FKey";
                tmpParas.Add(new SqlParam("@FKey", DbType.AnsiString, sKey));
            }

            DBUtils.Execute(ctx, sql, tmpParas);

            // 清理缓存
            var svs = new BusinessDataService();
            // The plain key, a form-style key built with an empty form id, and the XML key are
            // cleared; "_EMPTY" marker keys are not part of this list.
            var cacheKey = UserParameterUtils.ReturnUserParameterCacheKey(userId, parameterObjId, sKey);
            var cacheKeyEmpty = UserParameterUtils.ReturnUserParameterCacheKey(userId, string.Empty, parameterObjId, sKey);
            var cacheKeyXml = UserParameterUtils.ReturnUserParameterXmlCacheKey(userId, parameterObjId, sKey);
            svs.ClearCache(UserParameterUtils.RuturnUserParameterRegion(), ctx.GetDBCacheKey(), new List<string> { cacheKey,cacheKeyEmpty,cacheKeyXml});
        }

        /// <summary>
        /// 获取用户设置信息
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="userId">用户标识</param>
        /// <param name="parameterObjId">业务对象标识</param>
        /// <param name="parameterName">参数名称</param>
        /// <returns>值</returns>
        public object GetParamter(Context ctx, long userId, string parameterObjId, string parameterName)
        {
            // Reads the first parameter row for the user and object, ignoring the key column, and
            // returns either the whole deserialized object or one property value. It returns null
            // when there is no row or the stored value is empty.
            string result = string.Empty;

            // With several keys stored for the same user and object, the row returned first by the
            // database is used.
            string selectstr = String.Format("SELECT * FROM {0} WHERE FParameterObjId = @FParameterObjId  AND FUserId = @UserId", "T_BAS_UserParameter");
            List<SqlParam> mylist = new List<SqlParam>()
                {
                    new SqlParam("@FParameterObjId", DbType.AnsiString, parameterObjId),
                    new SqlParam("@UserId", DbType.Int64, userId)
                };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, selectstr, mylist))
            {
                if (reader.Read())
                {
                    result = DBReaderUtils.GetString(reader, "FParameters");
                }

                reader.Close();
            }

            if (string.IsNullOrEmpty(result))
            {
                return null;
            }

            if (ctx.DatabaseType != DatabaseType.MS_SQL_Server && DatabaseType.MS_SQL_Server_Inner != ctx.DatabaseType)
            {
                // XML前加Root根节点
                result = StringUtils.FixedOrcalXMLString(result);
            }

            MetaDataService md = new MetaDataService();
            // The object is deserialized against the metadata of parameterObjId, so the stored XML
            // must match that form.
            BusinessInfo info = ((FormMetadata)md.Load(ctx, parameterObjId)).BusinessInfo;

            var binder = new DynamicObjectDcxmlBinder(info);
            var deserializer = new DcxmlSerializer(binder);
            var cultureInfo = new CultureInfo(LocaleIds.CHS);
            binder.Culture = cultureInfo;
            var obj = (DynamicObject)deserializer.DeserializeFromString(result);
            // A null or empty parameterName returns the whole DynamicObject; any other name is
            // read as a property of the object.
            if (!string.IsNullOrEmpty(parameterName))
            {
                return obj[parameterName];
            }
            else
            {
                return obj;
            }
        }

        /// <summary>
        /// 通过Key查询配置(不区分用户)
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sId">Key</param>
        /// <returns>参数组合</returns>
        public DynamicObject Load(Context ctx, string sId)
        {
            // Loads one parameter row by FId, whatever the user, and deserializes it against the
            // metadata named in its own FParameterObjId column.
            string strModeId = "";
            string strParaXML = string.Empty;
            string sql = String.Format("SELECT FParameterObjId,FParameters FROM {0} WHERE FId = @FId", "T_BAS_UserParameter");
            List<SqlParam> @params = new List<SqlParam>()
                {
                    new SqlParam("@FId", DbType.AnsiString, sId)
                };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, @params))
            {
                if (reader.Read())
                {
                    strModeId = DBReaderUtils.GetString(reader, "FParameterObjId");
                    strParaXML = DBReaderUtils.GetString(reader, "FParameters");
                }
                reader.Close();
            }
            // A missing row, a missing object id or empty XML returns null before any metadata is
            // loaded.
            if (string.IsNullOrEmpty(strModeId) || string.IsNullOrEmpty(strParaXML))
            {
                return null;
            }
            if (ctx.DatabaseType != DatabaseType.MS_SQL_Server && DatabaseType.MS_SQL_Server_Inner != ctx.DatabaseType)
            {
                // XML前加Root根节点
                strParaXML = StringUtils.FixedOrcalXMLString(strParaXML);
            }
            MetaDataService md = new MetaDataService();
            BusinessInfo info = ((FormMetadata)md.Load(ctx, strModeId)).BusinessInfo;

            var binder = new DynamicObjectDcxmlBinder(info);
            DcxmlSerializer serializer = new DcxmlSerializer(binder);
            serializer.ColloctionIgnorePKValue = true;
            CultureInfo cultureInfo = new CultureInfo(LocaleIds.CHS);
            binder.Culture = cultureInfo;
            DynamicObject obj = (DynamicObject)serializer.DeserializeFromString(strParaXML);
            // Referenced objects are loaded into the result before it is returned, as in the typed
            // Load.
            GetDynamicObject(ctx, obj);
            return obj;
        }
        /// <summary>
        /// 通过标识删除(不区分用户)
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sId">标识</param>
        /// <returns></returns>
        public bool Delete(Context ctx, string sId)
        {
            // Deletes a parameter row by FId for any user and returns true once the statement has
            // run; cache entries are not touched here.
            string sql = String.Format("DELETE FROM {0} WHERE FId = @FId", "T_BAS_UserParameter");
            List<SqlParam> @params = new List<SqlParam>()
                {
                    new SqlParam("@FId", KDDbType.AnsiString, sId)
                };
            DBUtils.ExecuteScalar<object>(ctx, sql, null, @params.ToArray());
            return true;
        }

        private void GetDynamicObject(Context ctx, DynamicObject obj)
        {
            // Loads the objects referenced by obj's properties through
            // CachedLoadReferenceObjectManager, using an OLEDbDriver for the current context, and
            // fills obj in place.
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            DynamicObjectType dynamicObjectType = obj.DynamicObjectType;
            CachedLoadReferenceObjectManager lrm = new CachedLoadReferenceObjectManager(ctx, dynamicObjectType, dbDriver);
            lrm.Load(obj);
        }


        /// <summary>
        /// Cache key format "SchemeId:{userId}:{formId}"; BatchClearNextEntryScheme builds the same
        /// text itself, so the two must stay identical.
        /// </summary>
        private string GetNextEntrySchemeIdCacheKey(Context ctx, string formId)
        {
            return string.Format("SchemeId:{0}:{1}", ctx.UserId, formId);
        }

        /// <summary>
        /// Returns the next-entry scheme id for the current user and form, read from the key
        /// NextEntrySchemeId row and cached, empty result included.
        /// </summary>
        public string GetNextEntrySchemeId(Context ctx, string formId)
        {
            var cacheKey = this.GetNextEntrySchemeIdCacheKey(ctx, formId);

            object cachedValue = CacheUtil.GetRCache(ctx.DBId, this.GetType().Namespace, cacheKey);
            if (cachedValue != null)
            {
                return cachedValue.ToString();
            }

            string result = string.Empty;
            string sql = string.Format(@" select FPARAMETERS from t_bas_userparameter
                                        where FKEY='NextEntrySchemeId' and  FUSERID=@FUSERID and FPARAMETEROBJID=@FPARAMETEROBJID", ctx.UserId, formId);
            var sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId),
                new SqlParam("@FPARAMETEROBJID", KDDbType.AnsiString, formId)
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                if (reader.Read())
                {
                    var para = DBReaderUtils.GetString(reader, "FPARAMETERS");
                    // The indexes assume the opening tag starts the text. Example:
                    // "<SchemeId>abc</SchemeId>" gives start 0+10=10 and close index 13, so
                    // 13-10=3 and Substring(10,3) returns "abc". "<SchemeId></SchemeId>" gives
                    // length 0 and "".
                    var startIndex = para.IndexOf("<SchemeId>") + 10;
                    var endIndex = para.IndexOf("</SchemeId>") - 10;
                    // When the closing tag is missing, IndexOf returns -1 and -11 is below zero,
                    // so the result stays "".
                    if (endIndex >= 0)
                    {
                        result = para.Substring(startIndex, endIndex);
                    }
                }
                reader.Close();
            }

            // An empty result is cached too, so users without a stored scheme are not queried
            // again until UpdateNextEntrySchemeId clears the key.
            CacheUtil.SetRCache(ctx.DBId, this.GetType().Namespace, cacheKey, result);

            return result;
        }

        /// <summary>
        /// Stores a user's next-entry scheme id for a form, clearing the cached value first so the
        /// next GetNextEntrySchemeId reads the new row.
        /// </summary>
        public virtual void UpdateNextEntrySchemeId(Context ctx, string formId, string nextEntrySchemeId)
        {
            var cacheKey = this.GetNextEntrySchemeIdCacheKey(ctx, formId);

            //update cache
            CacheUtil.ClearRCache(ctx.DBId, this.GetType().Namespace, cacheKey);

            // The value is wrapped in SchemeId tags, which GetNextEntrySchemeId and
            // BatchGetNextEntryScheme remove again on read.
            nextEntrySchemeId = "<SchemeId>" + nextEntrySchemeId + "</SchemeId>";
            // One batch either updates the existing row or inserts a new one; @FID is used only by
            // the insert branch.
            string sql = @"if exists(
                             select 1 from t_bas_userparameter
                             where FKEY='NextEntrySchemeId' and  FUSERID=@FUSERID and FPARAMETEROBJID=@FPARAMETEROBJID
                             )
                             begin
                             Update   t_bas_userparameter set FPARAMETERS=@FPARAMETERS
                             where FKEY='NextEntrySchemeId' and  FUSERID=@FUSERID and FPARAMETEROBJID=@FPARAMETEROBJID
                             end
                             else
                            begin
                            insert into t_bas_userparameter(FID,FKEY,FUSERID,FPARAMETEROBJID,FPARAMETERS)
                            values(@FID,'NextEntrySchemeId',@FUSERID,@FPARAMETEROBJID,@FPARAMETERS)
                            end";
            var sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FPARAMETERS", KDDbType.String, nextEntrySchemeId),
                new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId),
                new SqlParam("@FPARAMETEROBJID", KDDbType.AnsiString, formId),
                new SqlParam("@FID", KDDbType.AnsiString, SequentialGuid.NewGuid().ToString())
            };
            DBUtils.Execute(ctx, sql, sqlParams);
        }

        /// <summary>
        /// Returns every user's next-entry scheme row for a form, with FPARAMETERS reduced to the
        /// bare scheme id by removing the SchemeId tags.
        /// </summary>
        public List<DynamicObject> BatchGetNextEntryScheme(Context ctx, string formId)
        {
            string sql = @" 
SELECT FID, FPARAMETERS, FUSERID
FROM T_BAS_USERPARAMETER
WHERE FKEY='NextEntrySchemeId' 
AND FPARAMETEROBJID=@FPARAMETEROBJID";
            var properties = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, new SqlParam("@FPARAMETEROBJID", KDDbType.AnsiString, formId)).ToList();
            foreach (var property in properties)
            {
                // Oracle values are first repaired with FixedOrcalXMLString, and newlines are
                // removed as well; other databases only lose the tags.
                if (ctx.DatabaseType == DatabaseType.Oracle
                    || ctx.DatabaseType == DatabaseType.Oracle_Inner
                    || ctx.DatabaseType == DatabaseType.Oracle_OEM)
                {
                    property["FPARAMETERS"] = StringUtils.FixedOrcalXMLString(Convert.ToString(property["FPARAMETERS"]))
                        .Replace("<SchemeId>", "").Replace("</SchemeId>", "").Replace("\n", "");
                }
                else
                {
                    property["FPARAMETERS"] = Convert.ToString(property["FPARAMETERS"]).Replace("<SchemeId>", "").Replace("</SchemeId>", "");
                }
            }
            return properties;
        }

        /// <summary>
        /// Clears the stored scheme id of the given rows by setting FPARAMETERS to an empty
        /// SchemeId element, after clearing each row's cached value. An empty list does nothing.
        /// </summary>
        public void BatchClearNextEntryScheme(Context ctx, string formId, List<DynamicObject> objs)
        {
            if (objs.Count == 0)
            {
                return;
            }
            foreach (var obj in objs)
            {
                // Each key is built from the row's FUSERID in the same format as
                // GetNextEntrySchemeIdCacheKey, so the matching cache entry is removed.
                var cacheKey = $"SchemeId:{Convert.ToString(obj["FUSERID"])}:{formId}";
                CacheUtil.ClearRCache(ctx.DBId, this.GetType().Namespace, cacheKey);
            }
            StringBuilder sb = new StringBuilder();
            sb.Append($@"UPDATE T_BAS_USERPARAMETER SET FPARAMETERS = '<SchemeId></SchemeId>' ");
            // Fewer than 100 rows use one named parameter per id. Example: three rows give "WHERE
            // FID IN(@FID0,@FID1,@FID2)" with their FID values bound in that order.
            if (objs.Count < 100)
            {
                string ids = string.Join(",", objs.Select((o, i) =>
                {
                    return $"@FID{i}";
                }));
                var idParams = objs.Select((o, i) => new SqlParam($"@FID{i}", KDDbType.AnsiString, Convert.ToString(o["FID"]))).ToList();
                sb.AppendFormat("WHERE FID IN({0})", ids);
                DBUtils.Execute(ctx, sb.ToString(), idParams);
            }
            else
            {
                string[] cuids = objs.Select(o =>
                {
                    return Convert.ToString(o["FID"]);
                }).ToArray();
                // From 100 rows on, all ids go in one table-valued @ids parameter, joined as alias
                // b through EXISTS, so the statement size does not grow with the row count.
                string filetr = $"WHERE EXISTS ({StringUtils.GetSqlWithCardinality(cuids.Length, "@ids", 2)} WHERE b.FID=T_BAS_USERPARAMETER.FID)";
                sb.Append(filetr);
                DBUtils.Execute(ctx, sb.ToString(), new SqlParam("@ids", KDDbType.Udt, cuids));
            }
        }

        /// <summary>
        /// Creates a new parameter object from default values, overwrites the fields named in
        /// myParams, and saves it for the user under the "UserParameter" key. Dictionary keys must
        /// be property names of the form's data object.
        /// </summary>
        public bool InsertNewUserParammter(Context ctx, BusinessInfo businessInfo, string parameterObjId, long userId,
            Dictionary<string, object> myParams)
        {
            IDefaultValueCalculator calc = new DefaultValueCalculator();
            using (DynamicFormModelProxy viewModel = DynamicFormModelHelper.CreateModelProxy(ctx, businessInfo, calc))
            {
                viewModel.CreateNewData();
                foreach (KeyValuePair<string, object> keyValuePair in myParams)
                {
                    viewModel.DataObject[keyValuePair.Key] = keyValuePair.Value;
                }
                return Save(ctx, businessInfo, viewModel.DataObject, parameterObjId, userId, "UserParameter");
            }
        }

        /// <summary>
        /// 清理用户配置
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="parameterObjId">表单ID</param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public bool Clean(Context ctx, string parameterObjId, string sKey = "")
        {
            // Deletes stored parameters of an object for every user, for all keys or for one key,
            // and turns any exception into false.
            try
            {
                return this.ClearThrowable(ctx, parameterObjId, sKey);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the delete for all users in a transaction; any exception propagates, and true is
        /// returned only when it completes.
        /// </summary>
        internal bool ClearThrowable(Context ctx, string parameterObjId, string sKey = "")
        {
            var sql = "";
            using (var trans = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                var pObjIdPara = new SqlParam("@FParameterObjId", DbType.AnsiString, parameterObjId);
                var keyPara = new SqlParam("@FKey", DbType.AnsiString, sKey);
                SqlObject delSql;
                if (!string.IsNullOrEmpty(sKey))
                {
                    sql = string.Format("DELETE FROM {0} WHERE FParameterObjId = @FParameterObjId AND FKey=@FKey", "T_BAS_UserParameter");
                    delSql = new SqlObject(sql, new List<SqlParam> { pObjIdPara, keyPara });
                }
                else
                {
                    sql = string.Format("DELETE FROM {0} WHERE FParameterObjId = @FParameterObjId ", "T_BAS_UserParameter");
                    delSql = new SqlObject(sql, new List<SqlParam> { pObjIdPara});
                }
                DBUtils.Execute(ctx, delSql.Sql, delSql.Param);
                trans.Complete();
            }
            return true;
        }

        /// <summary>
        /// Clears a user's form-scoped object key, its "_EMPTY" marker and the XML key, the same
        /// keys that the typed Load and LoadXml use.
        /// </summary>
        public void ClearCache(Context ctx, BusinessInfo info, long userId, string parameterObjId, string sKey = "UserParameter")
        {
            var cacheKey = UserParameterUtils.ReturnUserParameterCacheKey(userId, info.GetForm().Id, parameterObjId, sKey);
            var cacheKeyXml = UserParameterUtils.ReturnUserParameterXmlCacheKey(userId, parameterObjId, sKey);
            var cacheKeyList = new List<string>();
            cacheKeyList.Add(cacheKey);
            cacheKeyList.Add(cacheKey + "_EMPTY");
            cacheKeyList.Add(cacheKeyXml);
            var svs = new BusinessDataService();
            svs.ClearCache(UserParameterUtils.RuturnUserParameterRegion(), ctx.GetDBCacheKey(), cacheKeyList);
        }
        /// <summary>
        /// Clears the three keys from GetCacheKeyList for one user, object and key.
        /// </summary>
        public void ClearCache(Context ctx, string parameterObjId, long userId, string sKey = "")
        {
            var cacheKeyList = GetCacheKeyList(parameterObjId, userId, sKey);
            var svs = new BusinessDataService();
            svs.ClearCache(UserParameterUtils.RuturnUserParameterRegion(), ctx.GetDBCacheKey(), cacheKeyList);
        }

        /// <summary>
        /// Builds the plain key, the same key with "_EMPTY" appended and the XML key, in that
        /// order, for one user, object and key.
        /// </summary>
        internal List<string> GetCacheKeyList(string parameterObjId, long userId, string sKey)
        {
            var cacheKey = UserParameterUtils.ReturnUserParameterCacheKey(userId, parameterObjId, sKey);
            var cacheKeyXml = UserParameterUtils.ReturnUserParameterXmlCacheKey(userId, parameterObjId, sKey);
            var cacheKeyList = new List<string> { cacheKey, $"{cacheKey}_EMPTY", cacheKeyXml };
            return cacheKeyList;
        }

        /// <summary>
        /// Pairs a parameter object id with a key, default "", for the bulk cache clearing below.
        /// </summary>
        internal struct ParameterObj
        {
            public string ParameterObjId;
            public string Key;

            public ParameterObj(string paraObjId, string key = "")
            {
                this.ParameterObjId = paraObjId;
                this.Key = key;
            }
        }

        /// <summary>
        /// Reads every user id from T_SEC_USER, lets the optional callback add more ids such as the
        /// shared -100 user, then clears the cache keys for each user and object pair.
        /// </summary>
        internal void ClearAllUserCache(Context ctx, List<ParameterObj> parameterObjList, Action<List<long>> appendSpecUseAct = null)
        {
            //清理相关用户的缓存标识
            List<long> userIdList = new List<long>();
            using (var reader = DBUtils.ExecuteReader(ctx, "SELECT FUSERID FROM T_SEC_USER"))
            {
                while (reader.Read())
                {
                    userIdList.Add(reader.GetValue<long>("FUSERID"));
                }
            }
            if (appendSpecUseAct != null)
            {//补充特殊用户
                appendSpecUseAct(userIdList);
            }
            ClearUserCache(ctx, userIdList, parameterObjList);
        }

        /// <summary>
        /// Clears three keys for each user and object pair. Example: 2 users and 3 objects give
        /// 2*3*3 = 18 keys in one ClearCache call. A null list does nothing.
        /// </summary>
        internal void ClearUserCache(Context ctx, List<long> userIdList, List<ParameterObj> parameterObjList)
        {
            if (userIdList == null || parameterObjList == null)
            {
                return;
            }
            var cacheKeyList = new List<string>();
            //清理相关用户的缓存标识
            foreach (var userId in userIdList)
            {
                foreach (var parameterObj in parameterObjList)
                {
                    cacheKeyList.AddRange(GetCacheKeyList(parameterObj.ParameterObjId, userId, parameterObj.Key));
                }
            }
            var svs = new BusinessDataService();
            svs.ClearCache(UserParameterUtils.RuturnUserParameterRegion(), ctx.GetDBCacheKey(), cacheKeyList);
        }

        /// <summary>
        /// 按Key查询所有用户的配置
        /// </summary>
        /// <param name="ctx">上下文环境</param>
        /// <param name="keys">Key集合</param>
        /// <returns>用户的配置</returns>
        public DynamicObjectCollection QueryParametersByKey(Context ctx, List<string> keys)
        {
            // Returns every user's rows whose FKEY is in keys, with Root tags removed from
            // FPARAMETERS; an empty list returns null without a query.
            if (keys.Count < 1)
                return null;

            // The distinct keys are passed together in @ids and split by fn_StrSplit; the
            // cardinality hint uses the number of distinct keys, such as 3 for keys A, B, A, B, C.
            var ids = string.Format(" where exists (select /*+ cardinality(b {0}) */1 from table(fn_StrSplit(@ids, ',',2)) Tb where Ta.FKEY=Tb.FId)"
                , keys.Distinct().Count());
            string sql = string.Format(" select FKEY, FUSERID, FPARAMETEROBJID, FPARAMETERS from {0} Ta {1} ", "T_BAS_UserParameter", ids);

            var data = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, new SqlParam("@ids", KDDbType.AnsiString, keys.Distinct().ToArray()));
            foreach (var item in data)
            {
                // Databases other than the two SQL Server types first repair the XML text with
                // FixedOrcalXMLString; on every database the Root tags are removed, as in the
                // string Load.
                if (ctx.DatabaseType != DatabaseType.MS_SQL_Server && DatabaseType.MS_SQL_Server_Inner != ctx.DatabaseType)
                {
                    item["FPARAMETERS"] = StringUtils.FixedOrcalXMLString(Convert.ToString(item["FPARAMETERS"]))
                        .Replace("<Root>", "").Replace("</Root>", "");
                }
                else
                {
                    item["FPARAMETERS"] = Convert.ToString(item["FPARAMETERS"]).Replace("<Root>", "").Replace("</Root>", "");
                }
            }
            return data;
        }
        #endregion

    }
}
