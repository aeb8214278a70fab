/*
 * Loads and saves a form's page-setting user parameter through UserParameterService, keyed by form
 * id and a fixed key. Loading falls back from the current user's record to a shared record stored
 * under user id -1, and then to an empty success. Saving targets the current user, an explicit
 * user list, or all users (the current user plus the shared record, after a clear). Multi-user
 * writes run in a new transaction and are followed by cache clearing. Operation log entries naming
 * the affected users are written when the form operation is flagged for logging.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Kingdee.BOS.App.Core.Printing
{

    /// <summary>
    /// 直接输出仓储类
    /// </summary>
    class DirectPrintReposoitory
    {
        /// <summary>个人参数-全局配置</summary>
        private const long GlobalConfigUserId = -1;
        /// <summary>查询请求上下文</summary>
        readonly Context QueryCtx;
        /// <summary>个人参数服务</summary>
        UserParameterService _paraService;

        /// <summary>
        /// Created on first access and then reused by all later calls on this instance.
        /// </summary>
        UserParameterService ParaService
        {
            get
            {
                if (_paraService == null)
                {
                    _paraService = new UserParameterService();
                }
                return _paraService;
            }
        }
        /// <summary>个人参数key</summary>
        static string ParaKey { get => Kingdee.BOS.Core.KeyConst.PRINTPAGESETTING_KEY; }

        /// <summary>
        /// ctor
        /// </summary>
        public DirectPrintReposoitory(Context ctx)
        {
            QueryCtx = ctx;
        }
       /// <summary>
       /// Returns an error text, or null when the input is present and has a form id;
       /// SavePageSetting passes its save info here too, so it shares these checks.
       /// </summary>
       string ValidateInputArg(Kingdee.BOS.Core.NotePrint.UserParaInfo paraInfo)
        {
            if (paraInfo==null)
            {
                return "ParaInfo Is Null";
            }
            else if(paraInfo.FormId.IsNullOrEmptyOrWhiteSpace())
            {
                 return "FormId is Null";
            }
            return null;
        }

       internal ResultInfo<string> LoadPageSetting(Kingdee.BOS.Core.NotePrint.UserParaInfo paraInfo)
        {
            var err = ValidateInputArg(paraInfo);
            if (!err.IsNullOrEmptyOrWhiteSpace())
            {
                return new ResultInfo<string>(err, null, false);
            }
            //1.个人配置
            string result = ParaService.Load(QueryCtx, paraInfo.FormId, paraInfo.CurUserId, ParaKey);
 
            // A blank personal value counts as absent, so the lookup moves on to the shared
            // record. The result message records which source answered: UserSetting, GlobalSetting
            // or EmptySetting.
            if (!result.IsNullOrEmptyOrWhiteSpace())
            {
                return new ResultInfo<string>("UserSetting", result, true);
            }
            //2.全局参数
            result = ParaService.Load(QueryCtx, paraInfo.FormId, GlobalConfigUserId, ParaKey);
            if (!result.IsNullOrEmptyOrWhiteSpace())
            {
                return new ResultInfo<string>("GlobalSetting", result, true);
            }
            else //3.返回空值
            {
                // A missing setting is still reported as success; callers recognise this case by
                // the EmptySetting message and the blank value.
                return new ResultInfo<string>("EmptySetting", result, true);
            }
        }

        /// <summary>保存页面设置</summary>
       internal ResultInfo SavePageSetting(Kingdee.BOS.Core.NotePrint.UserParaSaveInfo paraSaveInfo)
        {
            var err = ValidateInputArg(paraSaveInfo);
            if (!err.IsNullOrEmptyOrWhiteSpace())
            {
                return new ResultInfo(err, false);
            }

            switch (paraSaveInfo.UserOption)
            {
                case Kingdee.BOS.Core.NotePrint.SaveUserOption.AllUser:
                    return SavePageSettingForAllUser(paraSaveInfo);
                case Kingdee.BOS.Core.NotePrint.SaveUserOption.UserList:
                    // The UserList option requires at least one id; a null or empty list is
                    // rejected before any write.
                    if (paraSaveInfo.UserIdList == null || !paraSaveInfo.UserIdList.Any())
                    {
                        return new ResultInfo($"{ Kingdee.BOS.Core.NotePrint.SaveUserOption.UserList}, UserIdList is Null", false);
                    }
                    return SavePageSettingForUserList(paraSaveInfo);
                case Kingdee.BOS.Core.NotePrint.SaveUserOption.CurUser:
                    return SavePageSettingForCurUser(paraSaveInfo);
                // Any other option value fails without touching storage.
                default:
                    return new ResultInfo("InputPara Cannot be handled", false);
            }
        }


        private ResultInfo SavePageSettingForAllUser(Kingdee.BOS.Core.NotePrint.UserParaSaveInfo paraSaveInfo)
        {
            // The current user's own record is written together with the shared record under -1,
            // so both carry the new setting.
            List<long> userIds = new List<long>()
            {
                paraSaveInfo.CurUserId,
                GlobalConfigUserId
            };

            var sqlObjs = LoadSavePageSetting(paraSaveInfo.FormId,userIds,paraSaveInfo.ParaSetting);
           
            try
            {
                // RequiresNew separates these writes from any surrounding transaction. The batch
                // commits only if Complete is reached. The clear call comes before the batch, so
                // it cannot remove the rows the batch inserts.
                using (var transactionScope = new KDTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    //所有人
                    ParaService.ClearThrowable(QueryCtx, paraSaveInfo.FormId, ParaKey);
                    DBUtils.ExecuteBatch(QueryCtx,sqlObjs);
                    transactionScope.Complete();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and returned as an unsuccessful result, and the cache
                // clearing and operation log below are skipped.
                return CollectErrMsg(paraSaveInfo, ex);
            }

            
            //清除相关的所有人的缓存
            List<UserParameterService.ParameterObj> objs = new List<UserParameterService.ParameterObj>()
            {
                new UserParameterService.ParameterObj(paraSaveInfo.FormId, ParaKey)
            };

            // The callback appends the shared id -1 to the user list the service passes to it, so
            // the shared record is included alongside the users.
            ParaService.ClearAllUserCache(QueryCtx, objs, (userList) => 
            {
                userList.Add(GlobalConfigUserId);
            });

            // This builder is only invoked inside WriteOperateLog, after that method has confirmed
            // that the form metadata and a logging-enabled operation exist.
            Func<BusinessInfo, FormOperation, List<LogObject>> logObjFunc = (businessInfo, formOp) =>
            {
                var ret = new List<LogObject>();
                string msg = string.Format(ResManager.LoadKDString("保存设置并应用到所有用户", "00215177000019246", SubSystemType.BOS), businessInfo.GetForm().Name);
                ret.Add(CreateLogObject(businessInfo, formOp, msg));
                return ret;
            };
            WriteOperateLog(paraSaveInfo, logObjFunc);
            return new ResultInfo(null, true);
        }

        private ResultInfo SavePageSettingForUserList(Kingdee.BOS.Core.NotePrint.UserParaSaveInfo paraSaveInfo)
        {
            // Duplicate ids are removed here, so cache clearing and log lines name each user once;
            // LoadSavePageSetting removes duplicates again for its own callers.
            List<long> userIds = paraSaveInfo.UserIdList.Distinct().ToList();
            var sqlObjs = LoadSavePageSetting(paraSaveInfo.FormId, userIds,paraSaveInfo.ParaSetting);
            try
            {
                using (var transactionScope = new KDTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    //指定用户
                    DBUtils.ExecuteBatch(QueryCtx, sqlObjs);
                    transactionScope.Complete();
                }
            }
            catch (Exception ex)
            {
                return CollectErrMsg(paraSaveInfo, ex);
            }
            //清除指定用户的缓存
            List<UserParameterService.ParameterObj> objs = new List<UserParameterService.ParameterObj>()
            {
                new UserParameterService.ParameterObj(paraSaveInfo.FormId, ParaKey)
            };
            // Only the listed users' cache entries are cleared, and only after the commit has
            // succeeded.
            ParaService.ClearUserCache(QueryCtx, userIds, objs);


            Func<BusinessInfo, FormOperation, List<LogObject>> logObjFunc = (businessInfo, formOp) =>
            {
                var ret = new List<LogObject>();
                string preMsg = string.Format(ResManager.LoadKDString("保存设置并应用到指定用户", "00215177000005209", SubSystemType.BOS), businessInfo.GetForm().Name);
                // User data is read only inside the log callback, so it is loaded only when
                // logging is enabled. If the user form metadata or its number and name fields are
                // unavailable, the list is null and no entries are logged.
                var userInfoList = GetUserInfo(userIds);
                if (userInfoList == null)
                {
                    return ret;
                }
                foreach (var userInfo in userInfoList)
                {
                    // Each user gets a separate entry shaped like prefix:Name[Number], using the
                    // display fallbacks of UserInfo.
                    ret.Add(CreateLogObject(businessInfo, formOp, $"{preMsg}:{userInfo.GetDisplayName()}[{userInfo.GetDisplayNumber()}]"));
                }
                return ret;
            };
            WriteOperateLog(paraSaveInfo, logObjFunc);
            return new ResultInfo(null, true);
        }

        /// <summary>
        /// A single-user save goes straight through ParaService.Save, with no transaction scope or
        /// cache call in this method. A false return is reported as a failure, and no log is
        /// written for it.
        /// </summary>
        private ResultInfo SavePageSettingForCurUser(Kingdee.BOS.Core.NotePrint.UserParaSaveInfo paraSaveInfo)
        {
            try
            {
                //个人 
                bool ret = ParaService.Save(QueryCtx, paraSaveInfo.FormId, paraSaveInfo.CurUserId, paraSaveInfo.ParaSetting, ParaKey, true);
                if (ret)
                {
                    Func<BusinessInfo, FormOperation, List<LogObject>> logObjFunc = (businessInfo, formOp) =>
                    {
                        var logObjs = new List<LogObject>();
                        string msg = string.Format(ResManager.LoadKDString("保存个人设置", "00215177000005210", SubSystemType.BOS), businessInfo.GetForm().Name);
                        logObjs.Add(CreateLogObject(businessInfo, formOp, msg));
                        return logObjs;
                    };
                    WriteOperateLog(paraSaveInfo, logObjFunc);
                }
                return new ResultInfo(ret ? null : "SavePageSettingForCurUser Error", ret);
            }
            catch (Exception ex)
            {
                return CollectErrMsg(paraSaveInfo, ex);
            }
        }


        /// <summary>
        /// The message combines the exception text, the serialized save request and the stack
        /// trace; the same text is logged and returned to the caller.
        /// </summary>
        private ResultInfo CollectErrMsg(Kingdee.BOS.Core.NotePrint.UserParaSaveInfo paraSaveInfo, Exception ex)
        {

                string msg = $"Msg:{ex.Message}\r\n{KDObjectConverter.SerializeObject(paraSaveInfo)}\r\n{ex.StackTrace}";
                Logger.Error(nameof(DirectPrintReposoitory), msg, null);
                return new ResultInfo(msg, false);
        }
        
        /// <summary>
        /// Collects one group of SQL statements for each distinct user id and executes nothing, so
        /// the caller decides the transaction; for example, ids {5, 5, -1} produce statements for 5
        /// and -1.
        /// </summary>
        private List<SqlObject> LoadSavePageSetting(string formId, List<long> userIdList,string paraSetting)
        {

            List<long> userIds = userIdList.Distinct().ToList();
            List<SqlObject> sqlObjs = new List<SqlObject>();
            foreach (var item in userIds)
            {
                sqlObjs.AddRange(ParaService.GetSaveSqlObject(formId, item, paraSetting,ParaKey,true));
            }
            return sqlObjs;
        }

        #region aux method

        /// <summary>
        /// Logging is best-effort. It returns quietly when there is no operation key, when the
        /// metadata or operation cannot be found, when the operation is not flagged
        /// WriteOperateLog, or when the callback yields no entries. A write failure is only logged,
        /// so the save result is unaffected.
        /// </summary>
        private void WriteOperateLog(Kingdee.BOS.Core.NotePrint.UserParaSaveInfo paraSaveInfo, Func<BusinessInfo, FormOperation, List<LogObject>> getLogObjFunc)
        {
            if (paraSaveInfo == null || paraSaveInfo.OperationKey == null || getLogObjFunc == null)
            {
                return;
            }
            var formMeta = new MetaDataService().Load(QueryCtx, paraSaveInfo.FormId, true) as FormMetadata;
            var businessInfo = formMeta == null ? null : formMeta.BusinessInfo;
            if (businessInfo == null)
            {
                return;
            }
            var formOp = businessInfo.GetForm().GetOperation(paraSaveInfo.OperationKey);
            if (formOp == null || !formOp.WriteOperateLog)
            {
                //如果未标记为日志操作的则返回
                return;
            }
            var logObjs = getLogObjFunc(businessInfo, formOp);
            if (logObjs == null || !logObjs.Any())
            {
                return;
            }
            try
            {
                ServiceHelper.GetService<ILogService>().BatchWriteLog(QueryCtx, logObjs);
            }
            catch ( Exception ex)
            {
                Logger.Error($"{nameof(DirectPrintReposoitory)}.{nameof(WriteOperateLog)}", ex.Message, ex);
            }
        }

        private LogObject CreateLogObject(BusinessInfo businessInfo, FormOperation formOp, string msg)
        {
            // Every entry built here records MobileBrowser as its environment; the object type and
            // subsystem come from the form, and the operation name comes from formOp.
            var logObj = new LogObject
            {
                Environment= Kingdee.BOS.Core.Log.OperatingEnvironment.MobileBrowser,
                ObjectTypeId = businessInfo.GetForm().Id,
                SubSystemId = businessInfo.GetForm().SubsysId,
                OperateName = formOp?.OperationName,
                Description = msg
            };
            return logObj;
        }

        /// <summary>
        /// Display values fall back in a chain: name, then number, then id. For example, an empty
        /// name with number U01 shows U01 from both methods, and if both are empty the id is shown.
        /// </summary>
        struct UserInfo
        {
            /// <summary>用户ID</summary>
            public string Id;
            /// <summary>用户名称</summary>
            public string Name;
            /// <summary>用户帐号</summary>
            public string Number;

            public string GetDisplayName()
            {
                if (Name.IsNullOrEmptyOrWhiteSpace())
                {
                    return GetDisplayNumber();
                }
                else
                {
                    return Name;
                }
            }
            public string GetDisplayNumber()
            {
                if (Number.IsNullOrEmptyOrWhiteSpace())
                {
                    return Id;
                }
                else
                {
                    return Number;
                }
            }
        }

        /// <summary>
        /// Reads only the number and name fields of the user form for the given ids. A field is
        /// skipped when its key or property name is blank, and null is returned when the metadata
        /// is missing or neither field qualifies.
        /// </summary>
        private List<UserInfo> GetUserInfo(List<long> userIds)
        {
            var formMeta = new MetaDataService().Load(QueryCtx, "SEC_User", true) as FormMetadata;
            var businessInfo = formMeta == null ? null : formMeta.BusinessInfo;
            if (businessInfo == null)
            {
                return null;
            }
            List<string> fieldKeys = new List<string>();
            Field numField = null;
            Field nameField = null;
            if (!businessInfo.GetForm().NumberFieldKey.IsNullOrEmptyOrWhiteSpace())
            {
                var field = businessInfo.GetField(businessInfo.GetForm().NumberFieldKey);
                if (!field.PropertyName.IsNullOrEmptyOrWhiteSpace())
                {
                    fieldKeys.Add(field.Key);
                    numField = field;
                }
            }
            if (!businessInfo.GetForm().NameFieldKey.IsNullOrEmptyOrWhiteSpace())
            {
                var field = businessInfo.GetField(businessInfo.GetForm().NameFieldKey);
                if (!field.PropertyName.IsNullOrEmptyOrWhiteSpace())
                {
                    fieldKeys.Add(field.Key);
                    nameField = field;
                }
            }
            if (!fieldKeys.Any())
            {
                return null;
            }
            var subObjInfo = businessInfo.GetSubBusinessInfo(fieldKeys);
            // Loads objects of a reduced type that carries just the chosen fields; any null
            // entries in the returned array are skipped.
            var objs = new ViewService().Load(QueryCtx, userIds.Select(x=>(object)x).ToArray(), subObjInfo.GetDynamicObjectType());
            List<UserInfo> userlist = new List<UserInfo>();
            foreach (var obj in objs)
            {
                if (obj == null)
                {
                    continue;
                }
                UserInfo userInfo = new UserInfo
                {
                    Id = ObjectUtils.Object2String(obj["Id"]),
                };
                if (numField != null)
                {
                    userInfo.Number = ObjectUtils.Object2String(obj[numField.PropertyName]);
                }
                if (nameField != null)
                {
                    userInfo.Name = ObjectUtils.Object2String(obj[nameField.PropertyName]);
                }
                userlist.Add(userInfo);
            }
            return userlist;
        }
        #endregion
    }
}
