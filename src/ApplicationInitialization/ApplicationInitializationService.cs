/*
 * Preloads data for data centers when the application starts. Each entry point puts a database ID
 * and two callback URLs into an InitializationParam and queues a background task running
 * ApplicationInitialization. That task logs a fixed account in over HTTP and touches permission
 * data for recently active users. It then loads fixed and recently used form metadata plus report
 * metadata, and asks the report preload service to preload. The static _InitializationStatus and
 * _Locks maps, keyed by database ID, are shared by every instance. They let later calls skip a
 * database already marked as started.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Kingdee.BOS;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Contracts.ApplicationInitialization;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.KDHttpUtility;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.ApplicationInitialization
{
	/// <summary>
	/// 应用初始化服务
	/// </summary>
    public class ApplicationInitializationService : IApplicationInitializationService
    {
        /// <summary>
        /// Static flag per key, shared by all instances and kept for the life of the process. True
        /// means work for that key has started. Keys are database IDs, or a database ID followed by
        /// "Html5MainConsole" for the console preload.
        /// </summary>
        private static ConcurrentDictionary<string, bool> _InitializationStatus = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Lock object per key, using the same keys as _InitializationStatus. Callers for one key
        /// serialize their check-and-start, while different keys proceed independently.
        /// </summary>
        private static ConcurrentDictionary<string, Object> _Locks = new ConcurrentDictionary<string, Object>();

        /// <summary>
		/// 应用初始化顺序一，登录
		/// </summary>
        public void Initialize(string requestUrl)
        {
            try
            {
                // Every entry point does nothing unless the application-initialization switch in
                // the current configuration is on.
                if (!KDConfiguration.Current.IsApplicationInitialization)
                {
                    return;
                }

                var dcNewService = ServiceFactory.GetDCNewService("");
                bool isPublicCloud = dcNewService.IsPublicCloud();
                // Public cloud deployments skip the preload entirely and no tasks are queued.
                if (isPublicCloud)
                {
                    return;
                }

                string loginUrl = GetLoginUrl(requestUrl);
                string wnUrl = GetWNReportInitUrl(requestUrl);
                ServiceFactory.GetDataCenterService(String.Empty);

                ManagementCenterServiceProxy center = new ManagementCenterServiceProxy();
                center.HostURL = KDConfiguration.Current.ManagementSiteUrl;
                // Fetches the data centers of the Normal database category from the management
                // site configured in KDConfiguration.
                var dcList = center.GetDataCenterList(Kingdee.BOS.Context.DataBaseCategory.Normal, null, null);

                // Caps how many data centers are handled. For example, 12 data centers with a
                // configured maximum of 5 gives max = 5, so only the first five in list order get
                // a task. With 3 data centers max stays 3.
                int max = (dcList.Count > KDConfiguration.Current.ApplicationInitializationMaxNumber)
                    ? KDConfiguration.Current.ApplicationInitializationMaxNumber
                    : dcList.Count;

                // The loop queues one task per data center and does not wait for any of them.
                // Several databases are therefore initialized concurrently with each other and
                // with the caller.
                for (int i = 0; i < max; i++)
                {
                    try
                    {
                        var dc = dcList[i];
                        // Every task gets login and report URLs built from the same incoming
                        // request, so all databases call back into the site that served this
                        // request.
                        string login = GetLoginUrl(requestUrl);
                        string init = GetWNReportInitUrl(requestUrl);

                        InitializationParam param = new InitializationParam();
                        param.DBId = dc.Id;
                        param.LoginUrl = login;
                        param.WNReportUrl = init;

                        var factory = new TaskFactory();
                        // The StartNew overload that takes a state object passes param to
                        // ApplicationInitialization(object). Errors thrown inside the task are
                        // handled there, not by the catch below.
                        factory.StartNew(ApplicationInitialization, param);
                    }
                    catch (Exception ex)
                    {
                        // Only a failure while preparing or queuing one data center lands here; it
                        // is logged and the loop continues with the next one.
                        Logger.Error("BOS.ApplicationInitialization", ex.Message, ex);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BOS.ApplicationInitialization", ex.Message, ex);
            }
        }

        /// <summary>
        /// 应用初始化顺序一，登录
        /// </summary>
        public void Initialize(string dbId, string requestUrl)
        {
            try
            {
                if (!KDConfiguration.Current.IsApplicationInitialization)
                {
                    return;
                }

                bool isIinitialization = false;
                // Lock-free fast path: once the task for this database has marked it as started,
                // later calls return at once.
                _InitializationStatus.TryGetValue(dbId, out isIinitialization);
                if (isIinitialization)
                {
                    return;
                }

                object lockObj = null;
                // Gets or creates the lock object for this database ID on first use.
                if (!_Locks.TryGetValue(dbId, out lockObj))
                {
                    lockObj = new object();
                    _Locks[dbId] = lockObj;
                }

                lock (lockObj)
                {
                    // Re-checks under the lock, because another caller may have queued the work
                    // between the first check and acquiring the lock.
                    _InitializationStatus.TryGetValue(dbId, out isIinitialization);
                    if (isIinitialization)
                    {
                        return;
                    }
                    //找不到登陆的URL就用当前的URL拼
                    string login = GetLoginUrl(requestUrl);
                    //获取控件分析初始化地址
                    string wnUrl = GetWNReportInitUrl(requestUrl);

                    InitializationParam param = new InitializationParam();
                    param.DBId = dbId;
                    param.LoginUrl = login;
                    param.WNReportUrl = wnUrl;

                    // The status flag is not set here; the queued task sets it in
                    // ApplicationInitialization. The lock therefore serializes callers only up to
                    // the point the task is queued.
                    var factory = new TaskFactory();
                    factory.StartNew(ApplicationInitialization, param);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BOS.ApplicationInitialization", ex.Message, ex);
            }
        }

        /// <summary>
        /// 初始化电脑版桌面，避免MC审计需要单个加载元数据
        /// </summary>
        public void InitializeHtml5MainConsole(string dbId)
        {
            Logger.Info("BOS.InitializeHtml5MainConsole.Begin", DateTime.Now.ToLongTimeString());
            try
            {
                bool isIinitialization = false;
                // Uses a separate key, so the console preload is tracked independently of the full
                // initialization for the same database.
                string lockKey = dbId + "Html5MainConsole";
                _InitializationStatus.TryGetValue(lockKey, out isIinitialization);
                if (isIinitialization)
                {
                    return;
                }

                object lockObj = null;
                if (!_Locks.TryGetValue(lockKey, out lockObj))
                {
                    lockObj = new object();
                    _Locks[lockKey] = lockObj;
                }

                lock (lockObj)
                {
                    _InitializationStatus.TryGetValue(lockKey, out isIinitialization);
                    if (isIinitialization)
                    {
                        return;
                    }

                    // The key is marked before any loading happens. If loading later fails, the
                    // flag stays true and later calls in this process still return early.
                    _InitializationStatus[lockKey] = true;

                    // Fixed form IDs the console needs. Card types read from the database below
                    // are appended to this list before anything is loaded.
                    var mustLoadModel = new string[]
                    {
                        "BOS_INFOFLOWLAYOUTPANEL_SMARTCARD","Org_StartMultiOrg","BD_GlobalizationSettings","ORG_Organizations","SEC_KDRoles","BOS_HtmlConsole","BOS_HtmlConsoleMain",
                        "BOS_INFOFLOWLAYOUTPANEL_CARD","SEC_PasswordPolicy","SEC_DistributeRole","SEC_DisableLoginAuthentication","WF_ProcDefBill","WF_ProcManager","BOS_List","BOS_BillUserParameter",
                        "BOS_StandardFilter","BOS_FilterScheme"
                    }.ToList();

                    //描述信息
                    var dataCenter = ServiceFactory.GetDataCenterService(String.Empty).GetDataCenterContextByID(dbId);

                    // Collects card types referenced by either table; the UNION also removes
                    // duplicates that appear in both.
                    string sqlCommand = @"select distinct FCARDOBJECT as FCARDTYPE from T_BAS_H5LAYOUTCARDTYPE union
                                   select distinct FCARDTYPE from T_BAS_CARDDETAIL ";
                    using (var reader = DBUtils.ExecuteReader(dataCenter, sqlCommand))
                    {
                        string sValue = string.Empty;
                        while (reader.Read())
                        {
                            // A row whose value cannot be read is skipped silently, so one bad row
                            // does not stop the remaining rows.
                            try
                            {
                                sValue = DBReaderUtils.GetString(reader, "FCARDTYPE");
                                if (!ObjectUtils.IsNullOrEmpty(sValue))
                                {
                                    mustLoadModel.Add(sValue);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Loads each listed form through the metadata service with the flag argument
                    // true. Blank IDs are skipped, the returned object is not used, and per-form
                    // failures are swallowed so the rest still load.
                    foreach (var model in mustLoadModel)
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(model))
                            {
                                var meta = ServiceFactory.GetMetaDataService(dataCenter).Load(dataCenter, model, true);
                            }
                        }
                        catch
                        {

                        }
                    }
                    isIinitialization = true;
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-row and per-form handlers reach here, such as
                // getting the context or running the query. The key stays marked as started.
                Logger.Error("BOS.InitializeHtml5MainConsole", ex.Message, ex);
            }
            Logger.Info("BOS.InitializeHtml5MainConsole.End", DateTime.Now.ToLongTimeString());
        }



        #region private
        /// <summary>
        /// 得到主网站地址
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        private string GetHost(string requestUrl)
        {
            string lowerUrl = requestUrl.ToLowerInvariant();
            int hostIndex = lowerUrl.IndexOf("initialization.aspx");
            if (hostIndex > 0)
            {
                return lowerUrl.Substring(0, hostIndex);
            }
            else
            {
                // Without the page name, the URL is cut at the first occurrence of the fixed
                // application folder segment and that segment is re-appended. Each test uses > 0,
                // so a match at position 0 counts as not found.
                hostIndex = lowerUrl.IndexOf("/k3cloud/");
                if (hostIndex > 0)
                {
                    return lowerUrl.Substring(0, hostIndex) + "/k3cloud/";
                }
                else
                {
                    hostIndex = lowerUrl.LastIndexOf("/");
                    if (hostIndex > 0)
                    {
                        return lowerUrl.Substring(0, hostIndex) + @"/";
                    }
                }
            }
            // Reached when no rule matched past position 0, for example an empty string. A null
            // requestUrl throws at ToLowerInvariant instead, and the URL builders catch that.
            return "http://localhost/K3Cloud/";
        }

        /// <summary>
        /// 得到登入URL
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        private string GetLoginUrl(string requestUrl)
        {
            try
            {
                string host = GetHost(requestUrl);
                // Appends the user-service login endpoint directly to the host string without
                // inserting a separator.
                string loginUrl = host + "Kingdee.BOS.ServiceFacade.ServicesStub.User.UserService.ValidateLoginInfo.common.kdsvc";

                return loginUrl;
            }
            catch (Exception ex)
            {
                Logger.Error("BOS.ApplicationInitialization", string.Format("requestUrl;{0} message:{1}", requestUrl, ex.Message), ex);
            }

            // On failure, callers receive an empty string instead of an exception, and the error
            // is logged together with the requestUrl.
            return String.Empty;
        }


        #region 登录、权限、元数据
        /// <summary>
        /// Task body for one database, taking an InitializationParam as the state object. The steps
        /// run in a fixed order: login, permission, form metadata, report metadata, report preload.
        /// Each step catches and logs its own errors, so one failed step does not stop the next.
        /// </summary>
        private void ApplicationInitialization(object param)
        {
            try
            {
                InitializationParam _param = param as InitializationParam;
                // A state object of any other type is ignored.
                if (_param == null)
                {
                    return;
                }

                bool isIinitialization = false;
                string dbId = _param.DBId;
                // The database is marked as started before any step runs, so a later Initialize
                // for the same ID returns early even if a step below fails.
                _InitializationStatus.TryGetValue(dbId, out isIinitialization);
                if (!isIinitialization)
                {
                    //设置为已初始化
                    _InitializationStatus[dbId] = true;
                    //根据云平台数据中心获取上下文
                    var ctx = ServiceFactory.GetDataCenterService(String.Empty).GetDataCenterContextByID(dbId);

                    // 执行域登录
                    Login(_param.LoginUrl, ctx);

                    // 初始化权限
                    InitializePermission(ctx);

                    // 初始化元数据
                    IntializeMetadata(ctx);

                    //初始化报表元数据
                    IntializeWNReportMetadata(ctx);

                    // 初始化WNReport及分发
                    InitWNReport(ctx, _param);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BOS.ApplicationInitialization", ex.Message, ex);
            }
        }

        private void Login(string loginUrl, Kingdee.BOS.Context ctx)
        {
            try
            {
                Logger.Info("BOS", String.Format("Application DBId:{0} DataCenterName:{1} Initialize Login Begin", ctx.DBId, ctx.DataCenterName));

                // Turns off the Expect: 100-continue handshake for ServicePointManager-based
                // requests process-wide. The POST body is then sent without waiting for an interim
                // 100 response.
                ServicePointManager.Expect100Continue = false;

                //所有登陆逻辑
                LoginInfo info = new LoginInfo();
                // Builds the login request for a fixed initializer account against this database's
                // account ID, using Validate authentication and a normal login type.
                info.AcctID = ctx.DBId;
                info.Username = "Initializater";
                info.Password = "<initializer-password>";
                info.Lcid = 2052;
                info.AuthenticateType = AuthenticationType.Validate;
                info.LoginType = LoginType.NormalERPLogin;
                info.PasswordIsEncrypted = false;

                Dictionary<string, string> param = new Dictionary<string, string>();
                // Posts two form fields: ap0 empty and ap1 holding the LoginInfo serialized by
                // KDObjectConverter. The returned string is stored but never inspected.
                param.Add("ap0", String.Empty);
                param.Add("ap1", KDObjectConverter.SerializeObject(info));
                string backObject = RequestUtility.HttpPost(loginUrl, param, 30000, null);

                Logger.Info("BOS", String.Format("Application DBId:{0} DataCenterName:{1} Initialize Login End", ctx.DBId, ctx.DataCenterName));


            }
            catch (Exception ex)
            {
                Logger.Error("BOS.LoginInitialization", ex.Message, ex);
            }
        }

        private void InitializePermission(Kingdee.BOS.Context ctx)
        {
            try
            {
                Logger.Info("BOS", String.Format("Application DBId:{0} DataCenterName:{1} Initialize Permission Begin", ctx.DBId, ctx.DataCenterName));

                // Looks back one day from now. Users with any login record since then are returned
                // once each, because of the GROUP BY.
                SqlParam param = new SqlParam("@FDATETIME", KDDbType.DateTime, DateTime.Now.AddDays(-1));
                string querySql = @"select FUSERID from T_SEC_UserLoginSituation where FDATETIME>=@FDATETIME group by FUSERID ";
                var paramList = new List<SqlParam>();
                paramList.Add(param);

                using (var reader = DBUtils.ExecuteReader(ctx, querySql, paramList))
                {
                    while (reader.Read())
                    {
                        try
                        {
                            long userId = DBReaderUtils.GetInt(reader, "FUSERID");
                            // The shared ctx.UserId is overwritten for each row. After the loop,
                            // the context carries the last user's ID into the later metadata and
                            // report steps. The GetUserOrg result is discarded.
                            ctx.UserId = userId;
                            ServiceFactory.GetPermissionService(ctx).GetUserOrg(ctx, userId);
                        }
                        catch (Exception ex)
                        {
                            // A failure for one user is logged and the loop continues with the
                            // next row.
                            Logger.Error("BOS.InitializePermission", ex.Message, ex);
                        }
                    }
                }

                //初始化用户产品化数据范围
                ServiceFactory.GetDataCenterService(ctx).GetDataCenterProductInfo(ctx);

                Logger.Info("BOS", String.Format("Application DBId:{0} DataCenterName:{1} Initialize Permission End", ctx.DBId, ctx.DataCenterName));
            }
            catch (Exception ex)
            {
                Logger.Error("BOS.InitializePermission", ex.Message, ex);
            }
        }

        private void IntializeMetadata(Kingdee.BOS.Context ctx)
        {
            try
            {
                Logger.Info("BOS", String.Format("Application DBId:{0} DataCenterName:{1} Intialize Metadata Begin", ctx.DBId, ctx.DataCenterName));

                // Fixed form IDs that are always loaded. Object types from recent operation logs
                // are appended below.
                var mustLoadModel = new string[]
                {
                    "BOS_HtmlConsole","BOS_HtmlConsoleMain","BOS_MainSystemMenuCard","BOS_INFOFLOWLAYOUTPANEL_CARD","BOS_HtmlConsoleMainFooter","BOS_H5ComFunsCard",
                    "Org_StartMultiOrg","BD_GlobalizationSettings","SEC_PasswordPolicy","SEC_DistributeRole","ORG_Organizations","SEC_KDRoles","SEC_DisableLoginAuthentication","WF_ProcDefBill",
                    "WF_ProcManager",
                    "BOS_BFDesigner","BF_Instance",
                    "BOS_List","BOS_BillUserParameter","BOS_StandardFilter","BOS_FilterScheme",
                    "BOS_H5DataViewCard","BOS_MainSystemMenu","BOS_H5LinksCard",
                    "BOS_MainConsoleSutra","BOS_INFOPANEL","BOS_COMMFUNC",
                    "WF_Worklist_IndexMain","WF_AssignmentBill","BOS_ConsoleMyBusiness","BOS_ConsoleMyTabWork",
                    "BOS_ConsoleFunction","BOS_ConsoleProclamation","BOS_ConsoleKingdeeService",
                    "BOS_MainSystemSubMenuCard","BOS_MainSystemSubMenuCard_Std",
                    "BOS_XunTongConfig","BOS_H5UserLayout",
                    "BOS_H5MyMsgCard",
                    "H5ShowMySalePerformanceCard",
                    "BOS_H5KDCloudCommunityAct","BOS_H5CloudCommunityElite","BOS_BillFormParameter","BOS_PlatformConfig","BOS_ConsoleCommunity","BAS_WARNMERGEMESSAGE"
                }.ToList();
				
                // Adds every object type logged in the operation log in the last seven days that
                // also exists in t_meta_objecttype. An ID already in the fixed list is added again
                // and then loads twice.
                SqlParam param = new SqlParam("@FDATETIME", KDDbType.DateTime, DateTime.Now.AddDays(-7));
                string querySql = @"select FOBJECTTYPEID from T_BAS_OperateLog inner join t_meta_objecttype on T_BAS_OperateLog.FOBJECTTYPEID= t_meta_objecttype.fid where FDATETIME>@FDATETIME  group by FOBJECTTYPEID ";
                var paramList = new List<SqlParam>();
                paramList.Add(param);

                using (var reader = DBUtils.ExecuteReader(ctx, querySql, paramList))
                {
                    while (reader.Read())
                    {
                        string model = DBReaderUtils.GetString(reader, "FOBJECTTYPEID");
                        if (!string.IsNullOrWhiteSpace(model))
                        {
                            mustLoadModel.Add(model);
                        }
                    }
                }

                foreach (var model in mustLoadModel)
                {
                    try
                    {
                        // Each form loads on its own, so a failing form is logged with its ID and
                        // the rest of the list still loads.
                        ServiceFactory.GetMetaDataService(ctx).Load(ctx, model, true);
                    }
                    catch(Exception ex)
                    {
                        Logger.Error("BOS.IntializeMetadata", string.Format( "formId:{0},message:{1}", model,ex.Message), ex);
                    }
                }

                Logger.Info("BOS", String.Format("Application DBId:{0} DataCenterName:{1} Intialize Metadata End", ctx.DBId, ctx.DataCenterName));
            }
            catch (Exception ex)
            {
                Logger.Error("BOS.IntializeMetadata", ex.Message, ex);
            }
        }

        private void IntializeWNReportMetadata(Kingdee.BOS.Context ctx)
        {
            try
            {
                Logger.Info("BOS", String.Format("Application DBId:{0} DataCenterName:{1} Intialize WNReportMetadata Begin", ctx.DBId, ctx.DataCenterName));
                // Selects object types by a model type code and a development type code. Each
                // returned ID is loaded through the metadata service in the same way as the forms
                // above.
                string querySql = @"SELECT FID FROM T_META_OBJECTTYPE WHERE FMODELTYPEID = 1600 AND FDEVTYPE=1";
                var mustLoadModelList = new List<string>();
                using (var reader = DBUtils.ExecuteReader(ctx, querySql))
                {
                    while (reader.Read())
                    {
                        string model = DBReaderUtils.GetString(reader, "FID");
                        if (!string.IsNullOrWhiteSpace(model))
                        {
                            mustLoadModelList.Add(model);
                        }
                    }
                }

                foreach (var model in mustLoadModelList)
                {
                    try
                    {
                        ServiceFactory.GetMetaDataService(ctx).Load(ctx, model, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("BOS.IntializeWNReportMetadata", string.Format("formId:{0},message:{1}", model, ex.Message), ex);
                    }
                }

                Logger.Info("BOS", String.Format("Application DBId:{0} DataCenterName:{1} Intialize WNReportMetadata End", ctx.DBId, ctx.DataCenterName));
            }
            catch (Exception ex)
            {
                Logger.Error("BOS.IntializeWNReportMetadata", ex.Message, ex);
            }
        }
        #endregion
        #region 控件分析初始化

        /// <summary>
        /// 得到控件分析的初始化URL
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        private string GetWNReportInitUrl(string requestUrl)
        {
            try
            {
                string host = GetHost(requestUrl);
                // Appends the report service path to the same host used for login, so the preload
                // call goes to the site that served the request.
                string url = host + @"Services/DevReportService.svc";
                
                return url;
            }
            catch (Exception ex)
            {
                Logger.Error("BOS.ApplicationInitialization", string.Format("requestUrl;{0} message:{1}", requestUrl, ex.Message), ex);
            }

            return String.Empty;
        }

        private void InitWNReport(Kingdee.BOS.Context ctx, InitializationParam param)
        {
            try
            {
                Kingdee.BOS.Log.Logger.Info("BOS", "Initialize WNReport Begin");
                // Builds a WCF client for IXReportPreloadService from the binding below and the
                // URL carried in param. It then calls Proload once.
                Binding binding = CreateBinding();
                ChannelFactory<IXReportPreloadService> channelFactory = new ChannelFactory<IXReportPreloadService>(binding, param.WNReportUrl);
                IXReportPreloadService client = channelFactory.CreateChannel();
                client.Proload();
                Kingdee.BOS.Log.Logger.Info("BOS", "Initialize WNReport End");
            }
            catch (Exception ex)
            {
                Logger.Error("BOS.WNReportInitialization", ex.Message, ex);
            }
        }

        private Binding CreateBinding()
        {
            // Basic HTTP binding with every size quota at int.MaxValue and 30-minute open, close,
            // send and receive timeouts. This keeps a large or slow preload exchange within the
            // binding's limits.
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.CloseTimeout = new TimeSpan(0, 30, 0);
            binding.OpenTimeout = new TimeSpan(0, 30, 0);
            binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
            binding.SendTimeout = new TimeSpan(0, 30, 0);

            return binding;
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// Carries one database ID and the two callback URLs from the Initialize methods to the
    /// background task as its state object.
    /// </summary>
    class InitializationParam
    {
        public string DBId { get; set; }
        public string LoginUrl { get; set; }
        public string WNReportUrl { get; set; }
    }
}
