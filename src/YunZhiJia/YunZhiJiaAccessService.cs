/*
 * Connects the local system to a remote team open platform: it finds secrets, gets and caches
 * access tokens, looks up person records for local users, fetches group keys, encrypts passwords
 * and manages stored light-app secrets. The main path runs from GetPerson to GetOpenAccess, then
 * GetGroupAccessToken, then GetAccessToken. That chain picks a secret through GetGroupSecrect or
 * GetAppAndTeamSecrect and reads the token cache before calling the remote token endpoint. Token
 * entries share one cache region and are split per tenant area by ctx.GetAreaCacheKey, under keys
 * built from the EID or app ID, the scope and the secret type. The key-fetching methods
 * (GetYZJSystemNewKey, GetNewKey, GetNewkeyBySN) map the remote alias strings onto the same
 * YZJKeyInfo fields that GetGroupSecrect and GetYZJSecret later read back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using Kingdee.BOS.App.Core.Messages.XunTong;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.CloudPlatform;
using Kingdee.BOS.BusinessEntity.XunTong;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Cvp;
using Kingdee.BOS.Core.YunZhiJia;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDHttpUtility;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Security;
using Kingdee.BOS.Util;
using Kingdee.Xuntong.Api;
using Kingdee.XT.Open;
using Kingdee.XT.Open.Model;
using Kingdee.XT.Open.Result;
using CompanyInfo = Kingdee.BOS.BusinessEntity.XunTong.CompanyInfo;

namespace Kingdee.BOS.App.Core.YunZhiJia
{
    /// <summary>
    /// Holds no instance state, so every call reloads settings and secrets; only the token cache
    /// carries data between calls.
    /// </summary>
    public class YunZhiJiaAccessService : IYunZhiJiaAccessService
    {
        #region
        /// <summary>
        /// Cache region name for tokens; with the area key from the context and the token key it
        /// forms the full address read by GetTokenByCache and written by SetTokenToCache.
        /// </summary>
        private const string YUN_ZHI_JIA_CACHE_TOKEN_REGION = "GetAccessToken";

        #endregion

        #region IYunZhiJiaAccessService 成员

        /// <summary>
        /// 获取人员
        /// </summary>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public ResultInfo<List<XTPersonInfo>> GetPerson(Context ctx, List<long> userIds)
        {
            // 获取用户所在单位人员(根据云之家用户ID)
            List<int> yzjUserIds = new List<int>();
            // Converts each long user ID to int so the int-based overload can be reused; callers
            // should keep IDs within Int32 range, since the cast narrows each value.
            foreach (var item in userIds)
            {
                int userId = (int)item;
                yzjUserIds.Add(userId.Long2Int());
            }
            // All real work happens in the List<int> overload, so both overloads return the same
            // shape of result.
            return this.GetPerson(ctx, yzjUserIds);
        }

        /// <summary>
        /// 获取人员
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userIds">格式：1,2,3</param>
        /// <returns></returns>
        public ResultInfo<List<XTPersonInfo>> GetPerson(Context ctx, List<int> userIds)
        {
            // Starts as a failure with ErrorCode 102; ErrorCode is not touched again in this
            // method, so callers should judge the outcome by Successful and Message rather than by
            // the code.
            ResultInfo<List<XTPersonInfo>> result = new ResultInfo<List<XTPersonInfo>>()
            {
                Successful = false,
                Message = string.Empty,
                ErrorCode = 102,
            };
            try
            {
                // Maps local user IDs to open IDs; the mapping list is kept so that each returned
                // person can later be tied back to its local UserId.
                var openids = new UserXunTongService().GetUserMapByUserId(ctx, userIds);
                List<string> openIdList = new List<string>();
                foreach (UserMapInfo map in openids)
                {
                    openIdList.Add(map.OpenId);
                }
                OpenAccessHelper helper = null;
                YunZhiJiaInfo info = new YunZhiJiaService().GetYunZhiJiaInfo(ctx);
                // Tries the read-only secret first and falls back to the read-and-write one; only
                // when both fail is the second attempt's error returned.
                var access = this.GetOpenAccess(ctx, SecretType.ReadOnly);
                if (!access.success)
                {
                    access = this.GetOpenAccess(ctx, SecretType.ReadAndWrite);
                    if (!access.success)
                    {
                        result.Successful = false;
                        result.Message = access.error;
                        return result;
                    }
                }
                
                // This check comes after access is resolved, so a missing configuration is
                // reported before a missing open ID; an empty list returns the localized OpenId
                // message without any remote call.
                if (openIdList.Count() == 0)
                {
                    result.Successful = false;
                    result.Message = ResManager.LoadKDString("无法获取到用户OpenId，请检查用户信息！","002002030032940", SubSystemType.BOS);
                    return result;
                }
                helper = access.data;
                // Sends all open IDs in a single request instead of one call per user.
                var res = helper.GetPerson(1, openIdList.ToArray());
                // Success and error text come straight from the remote reply; on failure Result
                // stays null.
                result.Successful = res.success;
                result.Message = res.error;
                if (res.success)
                {
                    var personInfos = new List<XTPersonInfo>();
                    foreach (var item in res.data)
                    {
                        // Copies each remote field one-to-one into the local person type, which
                        // adds a UserId slot the remote data does not have.
                        var personinfo = new XTPersonInfo
                        {
                            birthday= item.birthday,
                            contact=item.contact,
                            department=item.department,
                            email=item.email,
                            gender=item.gender,
                            isHidePhone=item.isHidePhone,
                            jobNo=item.jobNo,
                            jobTitle=item.jobTitle,
                            name=item.name,
                            openId=item.openId,
                            orgUserType=item.orgUserType,
                            phone=item.phone,
                            phones=item.phones,
                            photoUrl=item.photoUrl,
                            regSource=item.regSource,
                            status=item.status,
                        };
                        var lst = openids;
                        // Looks up the local user by open ID; if several mappings share one open
                        // ID only the first is used, and a person with no mapping keeps the
                        // default UserId.
                        var userMap = lst.FirstOrDefault(a => a.OpenId == item.openId);
                        if (!userMap.IsNullOrEmpty())
                        {
                            personinfo.UserId= userMap.UserId;
                        }
                        personInfos.Add(personinfo);
                    }
                    result.Result = personInfos;
                }
            }
            catch (Exception e)
            {
                // Logs the exception message and returns it as the result message, with Successful
                // false.
                XuntongLogHelper.WriteXTLog(e.Message);
                result.Successful = false;
                result.Message = e.Message;
                return result;
            }
            return result;
        }

        /// <summary>
        /// 获取云之家团队Token
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public ReportResult<Token> GetGroupAccessToken(Context ctx, SecretType sectype)
        {
            // Group scope needs no app ID, so an empty string is passed; GetAccessToken builds the
            // group cache key from the configured EID instead.
            return GetAccessToken(ctx, string.Empty, sectype, ScopeType.group);
        }

        /// <summary>
        /// 获取应用或者单聊的或者群聊的Token
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="appId"></param>
        /// <param name="scope">群聊，团队 需要用SectypeName 轻应用用AppSecret</param>
        /// <returns></returns>
        public ReportResult<Token> GetAccessToken(Context ctx, string appId, ScopeType scope)
        {
            // Uses the read-only secret type by default; for app and single scopes the type only
            // affects the cache key and the missing-secret message, because the secret itself
            // comes from the light app.
            return GetAccessToken(ctx,appId,SecretType.ReadOnly,scope);
        }

        /// <summary>
        /// 获取应用或者单聊的或者群聊的Token
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="appId"></param>
        /// <param name="sectype"></param>
        /// <param name="scopeIn">群聊，团队 需要用SectypeName 轻应用用AppSecret</param>
        /// <returns></returns>
        public ReportResult<Token> GetAccessToken(Context ctx, string appId, SecretType sectype, ScopeType scopeIn)
        {
            // Begins as failed so every early return reports failure unless a token is actually
            // found or fetched.
            ReportResult<Token> result = new ReportResult<Token>()
            {
                success=false
            };
            try
            {
                // The scope string is used both in the cache key and in the remote request, so the
                // two always agree for a given ScopeType.
                string scope = ScopeUtil.GetScopeType(scopeIn);
                string message = string.Empty;
                ResultInfo info = new ResultInfo();
                // App and single scopes use the light app's secret, group scope uses the team
                // secret of the requested type, and any other scope returns a fixed English error
                // without a remote call.
                if (scopeIn == ScopeType.app || scopeIn == ScopeType.single)  //轻应用|团队服务号
                {
                    info = this.GetAppAndTeamSecrect(ctx,appId);
                }
                else if (scopeIn== ScopeType.group)//团队
                {
                    info = this.GetGroupSecrect(ctx, sectype);
                }
                else
                {
                    result.success = false;
                    result.error = "Have no this ScopeType";
                    return result;
                }
                // ResultInfo.Message does double duty: it holds the secret on success and the
                // error text on failure.
                message = info.Message;
                // A failed lookup passes its error through unchanged, for example the invalid
                // light app ID message from GetLightAppInfo.
                if (!info.Successful)
                {
                    result.error = info.Message;
                    return result;
                }
                // A lookup can succeed yet give an empty secret, for example when that key was
                // never fetched; this reports the missing key by its localized name, and for
                // SecretType.SSOInfo the name is empty because GetSecretName has no label for it.
                if (message.IsNullOrEmptyOrWhiteSpace())
                {
                    var secretName = GetSecretName(sectype);
                    result.error= string.Format(ResManager.LoadKDString("无法获取到{0}信息，请重新配置", "002002030032263", SubSystemType.BOS), secretName);
                    return result;
                }
                DynamicObject xunTongSetting = this.InitXunTongConfig(ctx);
                IPubAcctConfig config = new PubAcctConfig(xunTongSetting);
                config.XunTongSettingObject = null;
                // For group scope the key uses the EID, otherwise the app ID; with app ID 1001 and
                // read-only type the key reads token_1001_, then the scope string, then _ReadOnly,
                // so different secret types never share a cached token.
                string accTokenKey = string.Format("token_{0}_{1}_{2}",scopeIn==ScopeType.group? config.GetEID():appId, scope, sectype.ToString());
                // GetTokenByCache returns a new empty Token on a miss or after expiry, so an empty
                // accessToken means the remote call is needed.
                Token cacheToken = this.GetTokenByCache(ctx, accTokenKey);
                if (!cacheToken.accessToken.IsNullOrEmptyOrWhiteSpace())
                {
                    result.success = true;
                    result.data = cacheToken;
                    return result;
                }
               
                PubAcctController controller = new PubAcctController(config);
                string yzjPathUrl = KDConfiguration.Current.YunZhiJiaPathUrl;
                // Requests a new token with the app ID, the secret, the scope string and the
                // configured base path.
                PushResult pushResult = controller.GetAccessToken(appId,message, scope, yzjPathUrl);
                // Copies the transport status first, so an outcome is recorded even before the
                // payload is read.
                result.success = pushResult.IsSuccess;
                result.error = pushResult.ErrorMsg;
                if (pushResult.IsSuccess)
                {
                    // On success the whole result is replaced by the deserialized payload, so
                    // success, error and data now come from the remote body, and the token is then
                    // cached under the same key; an exception here, for example a null token, ends
                    // in the catch block as a failure.
                    result = KDObjectConverter.DeserializeObject<ReportResult<Token>>(pushResult.Data);
                    this.SetTokenToCache(ctx, accTokenKey, result.data);
                }
                else
                {
                    result.success = false;
                    result.error = pushResult.ErrorMsg;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from settings loading or caching, becomes a failed
                // result with the exception message.
                result.success = false;
                result.error = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 获取云之家团队新刷新令牌
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="refreshToken"></param>
        /// <returns></returns>
        public ReportResult<Token> GetGroupRefreshToken(Context ctx, string refreshToken)
        {
            // Group refresh uses an empty app ID, as GetGroupAccessToken does.
            return GetRefreshToken(ctx, string.Empty,refreshToken, ScopeType.group);
        }

        /// <summary>
        /// 获取刷新令牌
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="appId">应用ID</param>
        /// <param name="refreshToken">refreshToken</param>
        /// <param name="scope">权限域：缺省为应用(app)，可选:单聊(single)，团队(group), 群聊(chat)</param>
        /// <returns></returns>
        public ReportResult<Token> GetRefreshToken(Context ctx,string appId,string refreshToken, ScopeType scopeIn)
        {
            // Starts as failed and is replaced by the remote payload only on success.
            ReportResult<Token> result = new ReportResult<Token>() { success = false };
            try
            {
                string scope = ScopeUtil.GetScopeType(scopeIn);
                DynamicObject xunTongSetting = this.InitXunTongConfig(ctx);
                IPubAcctConfig config = new PubAcctConfig(xunTongSetting);
                config.XunTongSettingObject = null;
                PubAcctController controller = new PubAcctController(config);
                string yzjPathUrl = KDConfiguration.Current.YunZhiJiaPathUrl;
                // The refreshed token is returned but not written to the cache, so GetAccessToken
                // keeps serving the earlier cached token until its own expiry.
                PushResult pushResult = controller.GetRefreshToken(appId,refreshToken, scope, yzjPathUrl);
                if (pushResult.IsSuccess)
                {
                    result = KDObjectConverter.DeserializeObject<ReportResult<Token>>(pushResult.Data);
                }
                else
                {
                    result.success = false;
                    result.error = pushResult.ErrorMsg;
                }
            }
            catch (Exception ex)
            {
                result.success = false;
                result.error = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 从缓存中读取Token
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="accTokenKey"></param>
        /// <returns></returns>
        private Token GetTokenByCache(Context ctx, string accTokenKey)
        {
            // Default return value: an empty token, which callers read as a cache miss.
            Token userToken = new Token();
            // The area key keeps token caches of different tenant areas apart even when the token
            // keys match.
            string areaGuid = ctx.GetAreaCacheKey();
            Token tokenCache = CacheUtil.GetCache(areaGuid, YUN_ZHI_JIA_CACHE_TOKEN_REGION, accTokenKey) as Token;
            // Uses the system time service, the same clock SetTokenToCache uses to stamp expiredt,
            // so the comparison is consistent.
            DateTime systemDateTime = new TimeService().GetSystemDateTime(ctx);

            // A cached token counts only while the current time is strictly before its expiry
            // time.
            if (tokenCache != null && DateTime.Compare(systemDateTime, tokenCache.expiredt) < 0)
            {
                //引用缓存值           
                userToken = tokenCache;
                // Rewrites expireIn as the seconds left; cached at 10:00 with expireIn 7200,
                // expiredt is 12:00, so a read at 11:30 reports 1800.
                userToken.expireIn = (int)(userToken.expiredt - systemDateTime).TotalSeconds;
            }

            return userToken;
        }

        /// <summary>
        /// 设置值到缓存
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="accTokenKey"></param>
        /// <param name="token"></param>
        private void SetTokenToCache(Context ctx, string accTokenKey, Token token)
        {
            string areaGuid = ctx.GetAreaCacheKey();
            // Turns the relative lifetime into an absolute expiry time; expireIn 0 gives expiredt
            // equal to now, which GetTokenByCache treats as already expired.
            token.expiredt = new TimeService().GetSystemDateTime(ctx).AddSeconds(token.expireIn);
            // The cache entry lives exactly as long as the token, so expireIn 7200 gives a
            // two-hour lifetime in both the entry and expiredt.
            CacheUtil.SetCache(areaGuid, YUN_ZHI_JIA_CACHE_TOKEN_REGION, accTokenKey, token, new TimeSpan(0, 0, token.expireIn));
        }

        /// <summary>
        /// 获取轻应用中的密钥
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        private ResultInfo GetAppAndTeamSecrect(Context ctx,string appId)
        {
            ResultInfo result = new ResultInfo();

            // Delegates validation and lookup to GetLightAppInfo, which checks built-in apps
            // before the database table.
            NormalResult<LightApp> app = this.GetLightAppInfo(ctx,appId);
            result.Successful = app.success;
            if (app.success)
            {
                // On success Message carries the plain app secret; on failure it carries the error
                // text, so callers must check Successful first.
                result.Message = app.data.AppSecret;
            }
            else
            {
                result.Message = app.error;
            }
            return result;
        }

        /// <summary>
        /// 获取团队级密钥
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sectype"></param>
        /// <returns></returns>
        private ResultInfo GetGroupSecrect(Context ctx, SecretType sectype)
        {
            ResultInfo result = new ResultInfo();
            result.Successful = false;
            // Reads the team configuration through the service factory on every call; nothing is
            // cached here.
            YunZhiJiaInfo info = ServiceFactory.GetYunZhiJiaService(ctx).GetYunZhiJiaInfo(ctx);
            // Without team info or key info no secret type can be resolved, so this returns early
            // with a localized message.
            if (info.IsNullOrEmpty() || info.KeyInfo.IsNullOrEmpty())
            {
                result.Message = ResManager.LoadKDString("无法获取到密钥信息！", "002002030032252", SubSystemType.BOS);
                return result;
            }
            // Maps each supported secret type to its stored key; SecretType.SSOInfo is not in this
            // chain and falls into the unknown-type branch.
            if (sectype == SecretType.ReadOnly)
            {
                result.Message = info.KeyInfo.ReadOnly;
            }
            else if (sectype == SecretType.ReadAndWrite)
            {
                result.Message = info.KeyInfo.ReadAndWrite;
            }
            else if (sectype == SecretType.TimeHelp)
            {
                result.Message = info.KeyInfo.TimeHelp;
            }
            else if (sectype == SecretType.FileUpLoad)
            {
                result.Message = info.KeyInfo.FileUpLoad;
            }
            else if (sectype == SecretType.IMService)
            {
                result.Message = info.KeyInfo.IMService;
            }
            else if (sectype == SecretType.LinkApp)
            {
                result.Message = info.KeyInfo.LinkApp;
            }
            else if (sectype == SecretType.Linkspace)
            {
                result.Message = info.KeyInfo.Linkspace;
            }
            else if (sectype == SecretType.Meeting)
            {
                result.Message = info.KeyInfo.Meeting;
            }
            else if (sectype == SecretType.SingIn)
            {
                result.Message = info.KeyInfo.SingIn;
            }
            else
            {
                result.Message = ResManager.LoadKDString("没有此种类型的密钥", "002002030032253", SubSystemType.BOS);
                return result;
            }
            // Success only means the type was known; the chosen secret may still be empty, which
            // GetAccessToken checks next.
            result.Successful = true;
            return result;
        }

        /// <summary>
        /// 初始化全局变量
        /// </summary>
        /// <param name="ctx"></param>
        private DynamicObject InitXunTongConfig(Context ctx)
        {
            SystemParameterService service = new SystemParameterService();
            // Loads the stored integration settings object used to build PubAcctConfig.
            DynamicObject systemParameter = service.Load(ctx, 0, 0, "BOS_XunTongConfig", 0, true);
            // A missing settings object gives a null database ID, and the null object is then
            // returned as is.
            var dbId = systemParameter.IsNullOrEmpty() ? null : systemParameter["FDBID"];
            // When the settings record names a different database than the current context, the
            // loaded copy is marked disabled; the change is made only on this in-memory object.
            if (!dbId.IsNullOrEmptyOrWhiteSpace() && !(ctx.DBId.Equals(dbId)))
            {
                systemParameter["FEnabled"] = false;
            }
            return systemParameter;
        }

        public ReportResult<YZJSystemInfo> GetYZJSystemNewKey(Context ctx, string userName, string password)
        {
            // Localized message used when no team EID is configured.
            var errormsg = ResManager.LoadKDString("没有配置云之家团队，请先在【云之家集成配置】中通过切换团队配置云之家团队", "002002030033682", SubSystemType.BOS);
            var res = new ReportResult<YZJSystemInfo>();
            var groupsecrets = new YZJKeyInfo();
            var yzjinfo = new YunZhiJiaService().GetYunZhiJiaInfo(ctx);
            // An empty EID stops the call before any remote request; success stays at its default
            // value.
            if (yzjinfo.EID.IsNullOrEmptyOrWhiteSpace())
            {
                res.error = errormsg;
                return res;
            }
            try
            {
                // The configured cloud app ID is sent as the product ID, which makes the remote
                // call also return a system app secret.
                string productId = KDConfiguration.Current.YunZhiJiaCloudAppId;
                // The helper is built with the EID and an empty token, because this call signs in
                // with a user name and password.
                OpenAccessHelper helper = new OpenYunZhiJiaHelper(yzjinfo.EID, "", KDConfiguration.Current.YunZhiJiaPathUrl);
                var response = helper.GetNewkey(userName, password, productId);
                res.success = response.success;
                res.error = response.error;
                if (res.success)
                {
                    foreach (var info in response.data.resGroupSecrets)
                    {
                        // Remote aliases may come wrapped in square brackets, so these are removed
                        // before matching: a bracketed groupsecret_sso_auth alias becomes
                        // groupsecret_sso_auth and fills SSOInfo; unknown aliases are skipped and
                        // a repeated alias keeps its last secret.
                        switch (info.alias.Replace("[", "").Replace("]", ""))
                        {
                            case "groupsecret_resource_openimport_r":
                                groupsecrets.ReadOnly = info.secret;
                                break;
                            case "groupsecret_resource_openimport_rw":
                                groupsecrets.ReadAndWrite = info.secret;
                                break;
                            case "groupsecret_resource_attendance":
                                groupsecrets.SingIn = info.secret;
                                break;
                            case "cloudwork_newwork":
                                groupsecrets.TimeHelp = info.secret;
                                break;
                            case "groupsecret_resource_docrest":
                                groupsecrets.FileUpLoad = info.secret;
                                break;
                            case "groupsecret_media_billing_boot":
                                groupsecrets.Meeting = info.secret;
                                break;
                            case "groupsecret_resource_linkapp":
                                groupsecrets.LinkApp = info.secret;
                                break;
                            case "groupsecret_resource_xtinterface":
                                groupsecrets.IMService = info.secret;
                                break;
                            case "groupsecret_resource_open_linkspace":
                                groupsecrets.Linkspace = info.secret;
                                break;
                            case "groupsecret_sso_auth":
                                groupsecrets.SSOInfo = info.secret;
                                break;
                            default:
                                break;
                        }
                    }
                    // Packs the mapped group secrets together with a copy of the system app ID and
                    // secret.
                    res.data = new YZJSystemInfo();
                    res.data.resGroupSecrets = groupsecrets;
                    res.data.sysAppSecret = new AppSecret();
                    res.data.sysAppSecret.appId = response.data.sysAppSecret.appId;
                    res.data.sysAppSecret.appSecret = response.data.sysAppSecret.appSecret;
                }
                else
                {
                    // Replaces the raw remote error with a localized description when the error
                    // code is known.
                    res.error = GetInterfaceGetSecretByUserErrroDesc(response.errorCode,response.error);
                }
            }
            catch (Exception ex)
            {
                res.success = false;
                res.error = ex.Message;
            }
            return res;
        }

        public ReportResult<YZJKeyInfo> GetNewKey(Context ctx, string userName, string password, string eid)
        {
            ReportResult<YZJKeyInfo> result = new ReportResult<YZJKeyInfo>();
            var groupsecrets = new YZJKeyInfo();
            result.success = false;
            try
            {
                // When no EID is passed, the configured team EID is used; with neither, the
                // localized not-configured message is returned.
                if (eid.IsNullOrEmptyOrWhiteSpace())
                {
                    var info = new YunZhiJiaService().GetYunZhiJiaInfo(ctx);
                    var errormsg = ResManager.LoadKDString("没有配置云之家团队，请先在【云之家集成配置】中通过切换团队配置云之家团队", "002002030033682", SubSystemType.BOS);
                    if (info.EID.IsNullOrEmptyOrWhiteSpace())
                    {
                        result.error = errormsg;
                        return result;
                    }
                    eid = info.EID;
                }
                OpenAccessHelper helper = new OpenYunZhiJiaHelper(eid, "", KDConfiguration.Current.YunZhiJiaPathUrl);
                // Same sign-in request as GetYZJSystemNewKey but without a product ID, so only
                // group secrets come back.
                var response = helper.GetNewkey(userName, password);
                result.success = response.success;
                result.error = response.error;
                if (result.success)
                {
                    foreach (var info in response.data)
                    {
                        // Uses the same alias-to-field mapping, with bracket removal, as
                        // GetYZJSystemNewKey.
                        switch (info.alias.Replace("[", "").Replace("]", ""))
                        {
                            case "groupsecret_resource_openimport_r":
                                groupsecrets.ReadOnly = info.secret;
                                break;
                            case "groupsecret_resource_openimport_rw":
                                groupsecrets.ReadAndWrite = info.secret;
                                break;
                            case "groupsecret_resource_attendance":
                                groupsecrets.SingIn = info.secret;
                                break;
                            case "cloudwork_newwork":
                                groupsecrets.TimeHelp = info.secret;
                                break;
                            case "groupsecret_resource_docrest":
                                groupsecrets.FileUpLoad = info.secret;
                                break;
                            case "groupsecret_media_billing_boot":
                                groupsecrets.Meeting = info.secret;
                                break;
                            case "groupsecret_resource_linkapp":
                                groupsecrets.LinkApp = info.secret;
                                break;
                            case "groupsecret_resource_xtinterface":
                                groupsecrets.IMService = info.secret;
                                break;
                            case "groupsecret_resource_open_linkspace":
                                groupsecrets.Linkspace = info.secret;
                                break;
                            case "groupsecret_sso_auth":
                                groupsecrets.SSOInfo = info.secret;
                                break;
                            default:
                                break;
                        }
                    }
                    result.data = groupsecrets;
                }
                else
                {
                    // Turns known remote error codes into localized text.
                    result.error = GetInterfaceGetSecretByUserErrroDesc(response.errorCode, response.error);
                }
            }
            catch (Exception ex)
            {
                XuntongLogHelper.WriteXTLog(ex.Message);
                result.success = false;
                result.error = ex.Message;
            }
            return result;
        }

        private string GetInterfaceGetSecretByUserErrroDesc(string errorCode,string errMsg)
        {
            string desc = string.Empty;
            // Without an error code the remote message is returned unchanged.
            if (string.IsNullOrEmpty(errorCode))
            {
                return errMsg;
            }
            // Known codes 3000 to 3004 get localized text, so 3001 becomes the wrong user name or
            // password message; any other code falls back to the remote message.
            switch (errorCode)
            {
                case "3000":
                    desc = ResManager.LoadKDString("用户名密码不能为空 或者是 获取是否是管理员接口返回的异常", "002002030031759", SubSystemType.BOS);
                    break;
                case "3001":
                    desc = ResManager.LoadKDString("用户名或密码错误", "002002030031758", SubSystemType.BOS);
                    break;
                case "3002":
                    desc = ResManager.LoadKDString("工作圈不存在", "002002030031760", SubSystemType.BOS);
                    break;
                case "3003":
                    desc = ResManager.LoadKDString("不是管理员", "002002030031761", SubSystemType.BOS);
                    break;
                case "3004":
                    desc = ResManager.LoadKDString("系统异常", "002002030031762", SubSystemType.BOS);
                    break;
                default:
                    desc = errMsg;
                    break;
            }
            return desc;
        }

        public CloudApiResult<YZJKeyInfo> GetNewkeyBySN(string productSN, List<string> alias)
        {
            CloudApiResult<YZJKeyInfo> reponse = new CloudApiResult<YZJKeyInfo>();
            var newKey = new YZJKeyInfo();
            // Error code 400 is the default, so validation failures report 400, and so do
            // exceptions thrown before the remote code is read.
            reponse.errcode = 400;
            if (productSN.IsNullOrEmptyOrWhiteSpace())
            {
                reponse.description = ResManager.LoadKDString("产品序列号为空，无法获取私钥", "002002030032254", SubSystemType.BOS);
                return reponse;
            }
            // An empty alias list is rejected before any request; the list must not be null,
            // because Count is read outside the try block.
            if (alias.Count == 0)
            {
                reponse.description = ResManager.LoadKDString("请添加需要获取的密钥名称", "002002030032255", SubSystemType.BOS);
                return reponse;
            }
            var recivedStr = string.Empty;
            try
            {
                var clientId = "<CLIENT_ID>";
                var clientSecrect = "<CLIENT_SECRET>";
                // Client credentials go URL-encoded in the query string, while the serial number
                // and aliases go in the POST form body.
                var query = "kdproduct/sn/group_secret?" + string.Format("client_id={0}&client_secret={1}", HttpUtility.UrlEncode(clientId), HttpUtility.UrlEncode(clientSecrect));
                var url = KDConfiguration.Current.MCloudOpenAPI + query;
                var dict = new Dictionary<string, string>();
                dict["sn"] = productSN;
                // Aliases are sent as one comma-separated value, so a list of two aliases a and b
                // is sent as a,b.
                dict["alias"] = String.Join(",", alias);
                recivedStr = RequestUtility.HttpPost(url, dict);
                // The raw reply is kept in recivedStr; a body that does not parse throws and is
                // handled by the catch block.
                CloudApiResult<YZJKey> res = KDObjectConverter.DeserializeObject<CloudApiResult<YZJKey>>(recivedStr);
                reponse.errcode = res.errcode;
                reponse.description = res.description;
                // Error code 0 means success; aliases are matched exactly here, with no bracket
                // removal as in the user-credential methods.
                if (reponse.errcode == 0)
                {
                    foreach (var info in res.data.secrets)
                    {
                        switch (info.alias)
                        {
                            case "groupsecret_resource_openimport_r":
                                newKey.ReadOnly = info.secret;
                                break;
                            case "groupsecret_resource_openimport_rw":
                                newKey.ReadAndWrite = info.secret;
                                break;
                            case "groupsecret_resource_attendance":
                                newKey.SingIn = info.secret;
                                break;
                            case "cloudwork_newwork":
                                newKey.TimeHelp = info.secret;
                                break;
                            case "groupsecret_resource_docrest":
                                newKey.FileUpLoad = info.secret;
                                break;
                            case "groupsecret_media_billing_boot":
                                newKey.Meeting = info.secret;
                                break;
                            case "groupsecret_resource_linkapp":
                                newKey.LinkApp = info.secret;
                                break;
                            case "groupsecret_resource_xtinterface":
                                newKey.IMService = info.secret;
                                break;
                            case "groupsecret_resource_open_linkspace":
                                newKey.Linkspace = info.secret;
                                break;
                            case "groupsecret_sso_auth":
                                newKey.SSOInfo = info.secret;
                                break;
                            default:
                                break;
                        }
                    }
                    reponse.data = newKey;
                }
            }
            catch (Exception e)
            {
                XuntongLogHelper.WriteXTLog(e.Message);
                // Logs the error and wraps it in a localized message; errcode keeps 400 when the
                // failure came before the remote code was copied, otherwise it keeps the remote
                // code.
                reponse.description = string.Format(ResManager.LoadKDString("获取私钥错误，错误信息：{0}", "002002030032257", SubSystemType.BOS), e.Message);
            }
            return reponse;
        }

        public CloudApiResult<YZJKeyInfo> GetNewkey(Context ctx, List<string> alias)
        {
            CloudApiResult<YZJKeyInfo> reponse = new CloudApiResult<YZJKeyInfo>();
            reponse.errcode = 400;
            // The product registration number serves as the serial number; without it the call
            // stops with error code 400.
            KDSimpleProduct simPro = ServiceFactory.GetDataCenterService(ctx).GetSimpleProductInfo(ctx);
            if (simPro.IsNullOrEmpty() || simPro.ProductRegNO.IsNullOrEmptyOrWhiteSpace())
            {
                reponse.description = ResManager.LoadKDString("无法获取到产品序列号,请确定为正式许可", "002002030032258", SubSystemType.BOS);
                return reponse;
            }
            // Delegates to GetNewkeyBySN, so validation of the alias list and the error codes come
            // from there.
            reponse = this.GetNewkeyBySN(simPro.ProductRegNO, alias);
            return reponse;
        }

        /// <summary>
        /// 得到旧版本的密钥
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public ReportResult<string> GetOldKey(Context ctx, string userName, string password,string eid)
        {
            ReportResult<string> result = new ReportResult<string>();
            result.success = false;
            try
            {
                // Falls back to the configured team EID when none is passed, as GetNewKey does.
                if (eid.IsNullOrEmptyOrWhiteSpace())
                {
                    var info = new YunZhiJiaService().GetYunZhiJiaInfo(ctx);
                    var errormsg = ResManager.LoadKDString("没有配置云之家团队，请先在【云之家集成配置】中通过切换团队配置云之家团队", "002002030033682", SubSystemType.BOS);
                    if (info.EID.IsNullOrEmptyOrWhiteSpace())
                    {
                        result.error = errormsg;
                        return result;
                    }
                    eid = info.EID;
                }
                OpenAccessHelper helper = new OpenYunZhiJiaHelper(eid, string.Empty, KDConfiguration.Current.YunZhiJiaPathUrl);
                var response = helper.GetOldKey(userName, password);
                // Converts the helper's reply into ReportResult<string> by serializing and
                // deserializing it, so the fields carry over by matching JSON names.
                result = KDObjectConverter.DeserializeObject<ReportResult<string>>(KDObjectConverter.SerializeObject(response));
            }
            catch (Exception ex)
            {
                XuntongLogHelper.WriteXTLog(ex.Message);
                result.success = false;
                result.error = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 获取OpenAccess
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="keyInfo"></param>
        /// <returns></returns>
        public ReportResult<OpenAccessHelper> GetOpenAccess(Context ctx, SecretType keyInfo)
        {
            // Localized not-configured message, shared by both failure branches that have no more
            // specific error.
            string message = ResManager.LoadKDString("没有配置云之家团队，请先在【云之家集成配置】中通过切换团队配置云之家团队", "002002030033682", SubSystemType.BOS);
            ReportResult<OpenAccessHelper> helper = new ReportResult<OpenAccessHelper>();
            OpenAccessHelper access = null;
            // Starts as success, and each failing branch clears the flag and sets an error.
            helper.success = true;
            try
            {
                // Resolves team info through the contract service; without info or EID the
                // not-configured message is returned.
                YunZhiJiaInfo info = Contracts.ServiceFactory.GetService<IYunZhiJiaService>(ctx).GetYunZhiJiaInfo(ctx);
                if (info != null && !info.EID.IsNullOrEmptyOrWhiteSpace())
                {
                    // Prefers token-based access when the requested secret type has a stored
                    // secret; otherwise falls back to key-file access if the team is marked as
                    // configured.
                    if (!info.KeyInfo.IsNullOrEmpty() && !this.GetYZJSecret(info.KeyInfo, keyInfo).IsNullOrEmpty())
                    {
                        // Goes through GetAccessToken, so a cached group token is reused and the
                        // secret lookup is repeated there.
                        var emm = this.GetGroupAccessToken(ctx, keyInfo);
                        // A failed token request is reported as a failure with the token error.
                        if (emm.success)
                        {
                            // The token helper uses a fixed base address here, not the configured
                            // path used by the key-file branch.
                            access = new OpenYunZhiJiaHelper(info.EID, emm.data.accessToken, "https://workspace.example");
                            helper.data = access;
                        }
                        else
                        {
                            helper.success = false;
                            helper.error = emm.error;
                        }

                    }
                    else if (info.IsConfig)
                    {
                        // Legacy access built from the EID, the stored key file path and the
                        // configured base path, with no token request.
                        access = new OpenAccessHelper(info.EID, info.KeyFilePath, KDConfiguration.Current.YunZhiJiaPathUrl);
                        helper.data = access;
                    }
                    else
                    {
                        helper.success = false;
                        helper.error = message;
                    }
                }
                else
                {
                    helper.success = false;
                    helper.error = message;
                }
            }
            catch (Exception ex)
            {
                helper.success = false;
                helper.error = ex.Message;
            }
            return helper;
        }

        private string GetYZJSecret(YZJKeyInfo keyInfo, SecretType keyType)
        {
            string secret = string.Empty;
            // Maps a secret type to its stored field; unmatched types give an empty string, which
            // GetOpenAccess reads as a missing secret.
            switch (keyType)
            {
                case SecretType.ReadOnly:
                    secret = keyInfo.ReadOnly;
                    break;
                case SecretType.FileUpLoad:
                    secret = keyInfo.FileUpLoad;
                    break;
                case SecretType.IMService:
                    secret = keyInfo.IMService;
                    break;
                case SecretType.LinkApp:
                    secret = keyInfo.LinkApp;
                    break;
                case SecretType.Linkspace:
                    secret = keyInfo.Linkspace;
                    break;
                case SecretType.Meeting:
                    secret = keyInfo.Meeting;
                    break;
                case SecretType.ReadAndWrite:
                    secret = keyInfo.ReadAndWrite;
                    break;
                case SecretType.SingIn:
                    secret = keyInfo.SingIn;
                    break;
                case SecretType.TimeHelp:
                    secret = keyInfo.TimeHelp;
                    break;
                case SecretType.SSOInfo:
                    secret = keyInfo.SSOInfo;
                    break;
                default:
                    break;
            }
            return secret;
        }

        private string GetSecretName(SecretType keyType)
        {
            string secret = string.Empty;
            // Gives the localized label used in the missing-secret message; SecretType.SSOInfo and
            // any unlisted type give an empty label.
            switch (keyType)
            {
                case SecretType.ReadOnly:
                    secret = ResManager.LoadKDString("通讯录只读密钥", "002002030032264", SubSystemType.BOS);
                    break;
                case SecretType.FileUpLoad:
                    secret = ResManager.LoadKDString("文件服务上传下载密钥", "002002030032265", SubSystemType.BOS);
                    break;
                case SecretType.IMService:
                    secret = ResManager.LoadKDString("IM服务密钥", "002002030032266", SubSystemType.BOS);
                    break;
                case SecretType.LinkApp:
                    secret = ResManager.LoadKDString("连接服务密钥", "002002030032267", SubSystemType.BOS);
                    break;
                case SecretType.Linkspace:
                    secret = ResManager.LoadKDString("生态圈同步密钥", "002002030032268", SubSystemType.BOS);
                    break;
                case SecretType.Meeting:
                    secret = ResManager.LoadKDString("会议时长密钥", "002002030032269", SubSystemType.BOS);
                    break;
                case SecretType.ReadAndWrite:
                    secret = ResManager.LoadKDString("通讯录可编辑密钥", "002002030032270", SubSystemType.BOS);
                    break;
                case SecretType.SingIn:
                    secret = ResManager.LoadKDString("签到数据密钥", "002002030032271", SubSystemType.BOS);
                    break;
                case SecretType.TimeHelp:
                    secret = ResManager.LoadKDString("时间助手密钥", "002002030032272", SubSystemType.BOS);
                    break;
                default:
                    break;
            }
            return secret;
        }

        public NormalResult<List<CompanyInfo>> GetAdminCompany(Context ctx, string userName, string password)
        {
            NormalResult<List<CompanyInfo>> result = new NormalResult<List<CompanyInfo>>();
            result.success = false;
            try
            {
                // No EID or token is needed, because the companies are looked up with the user
                // name and password alone.
                OpenYunZhiJiaHelper helper = new OpenYunZhiJiaHelper(string.Empty, string.Empty, KDConfiguration.Current.YunZhiJiaPathUrl);
                DefaultResult<List<Kingdee.XT.Open.Model.CompanyInfo>> response = helper.GetAdminCompany(userName, password);
                // Status, error and error code are copied even when no data comes back.
                result.success = response.success;
                result.error = response.error;
                result.errorCode = response.errorCode;
                List<CompanyInfo> companyList = new List<CompanyInfo>();
                // With no company data, result.data stays null rather than becoming an empty list.
                if (!response.data.IsNullOrEmpty())
                {
                    CompanyInfo com = null;
                    foreach (var item in response.data)
                    {
                        com = new CompanyInfo();
                        com.companyName = item.companyName;
                        com.eid = item.eid;
                        companyList.Add(com);
                    }
                    result.data = companyList;
                }
            }
            catch (Exception ex)
            {
                XuntongLogHelper.WriteXTLog(ex.Message);
                result.success = false;
                result.error = ex.Message;
            }
            return result;
        }

        public string EncryptPWD(string password, string salt)
        {
            string originalPwd = password;
            try
            {
                // An empty or whitespace password is returned as is, without encryption.
                if (!password.IsNullOrEmptyOrWhiteSpace())
                {
                    // Encoding.Default is also used by DecryptPWD, so text survives the round trip
                    // only when both sides use the same default encoding.
                    byte[] userPasswordByte = Encoding.Default.GetBytes(password);
                    byte[] encptyPwdByte = KDAesEncryptor.Encrypt(userPasswordByte, salt);
                    // The cipher bytes are stored as Base64 so they fit in a string field.
                    originalPwd = encptyPwdByte.ToBase64();
                }
            }
            catch (Exception e)
            {
                // On failure the error is logged and the input is returned unchanged, so callers
                // cannot tell from the value whether encryption took place.
                var message= $"EncryptPWD Errror:{e.Message}";
                Logger.Error("BOS", message, e);
            }
            return originalPwd;
        }

        public string DecryptPWD(string password, string salt)
        {
            string originalPwd = password;
            try
            {
                // Both the password and the salt must be non-blank; otherwise the input is
                // returned unchanged.
                if (!password.IsNullOrEmptyOrWhiteSpace()&& !salt.IsNullOrEmptyOrWhiteSpace())
                {
                    // Reverses EncryptPWD: Base64 to bytes, AES decrypt, then bytes to text with
                    // the same encoding.
                    var pwdByte = password.Base64ToBytes();
                    byte[] decptyPwdByte = KDAesEncryptor.Decrypt(pwdByte, salt);
                    originalPwd = Encoding.Default.GetString(decptyPwdByte);
                }
            }
            catch (Exception e)
            {
                // A bad Base64 string or a wrong salt is logged, and the input comes back
                // unchanged.
                var message = $"DecryptPWD Errror:{e.Message}";
                Logger.Error("BOS", message, e);
            }
            return originalPwd;
        }

        public NormalResult<LightApp> GetLightAppInfo(Context ctx,string appId)
        {
            var result = new NormalResult<LightApp>();
            // The app ID must be a non-blank integer string; for example 1001 passes, while abc
            // fails with error code 002005000001291.
            if (appId.IsNullOrEmptyOrWhiteSpace() || !appId.IsInt())
            {
                result.success = false;
                result.error = ResManager.LoadKDString("传入的轻应用ID不对，请重新输入!", "00212835030033690", SubSystemType.BOS);
                result.errorCode = "002005000001291";
                return result;
            }
            result.success = true;
            // Built-in platform apps are checked first; SingleOrDefault throws if two built-in
            // apps share an ID.
            var app = LightApp.SystemLightApps.SingleOrDefault(a => a.AppId == appId);
            if (app != null) //基础平台的获取轻应用	
            {
                result.data = app;
                return result;
            }
            else
            {
                // Falls back to apps stored in the database; when neither source knows the ID, an
                // English not-exist message with the same error code is returned.
                var app1 = GetLightAppOfBuildBySelf(ctx, appId);
                if (app1 == null)
                {
                    string message = string.Format("appId:{0} not exist", appId);
                    result.success = false;
                    result.errorCode = "002005000001291";
                    result.error = message;
                    return result;
                }
                else
                {
                    result.data = app1;
                }

            }
            return result;
        }

        public LightApp GetLightAppOfBuildBySelf(Context ctx,string appId)
        {
            LightApp app = null;
            // Looks up the plain and encrypted secret columns for one app ID, using a bound
            // parameter.
            string strSql = "select FAPPID,FAPPSECRET,FAPPSECRETEENCRP from T_BAS_LIGHTAPPS where FAPPID=@FAPPID";
            var dataReader = DBUtils.ExecuteDynamicObject(ctx, strSql, null, null, CommandType.Text, new SqlParam("@FAPPID", KDDbType.String, appId));
            // Returns null when no row exists, which GetLightAppInfo reports as not found.
            if (dataReader.Count == 0)
            {
                return app;
            }
            var pubService = ServiceFactory.GetPublicAccountService(ctx);
            // Only the first row is used if several rows share the app ID.
            var firstRow = dataReader.FirstOrDefault();
            var appsecret = ObjectUtils.GetString(firstRow["FAPPSECRET"]);
            var appsecrete = ObjectUtils.GetString(firstRow["FAPPSECRETEENCRP"]);
            // Both the plain and the encrypted column are handed to the public account service,
            // which decides which one gives the plaintext.
            var appsecretPlantext = pubService.GetPlaintext(ctx, appsecret,appsecrete);
            app = new LightApp()
            {
                AppId = appId,
                AppSecret = appsecretPlantext
            };
            return app;
        }

        public int EncryptAppSecret(Context ctx)
        {
            var cvpService = ServiceFactory.GetService<ICvpService>(ctx);
            // Picks rows that still have only a plain secret; with none, nothing is written and 0
            // is returned.
            DynamicObjectCollection notEncryptData = GetNotEncryptData(ctx);
            if (notEncryptData.Count == 0)
            {
                return 0;
            }
            var lst = EncryptDataAndParseSql(ctx, notEncryptData, cvpService);
            // All updates run in one batch, and the return value is the number of statements, one
            // per row found.
            DBUtils.ExecuteBatch(ctx, lst);
            return lst.Count;
        }

        private DynamicObjectCollection GetNotEncryptData(Context ctx)
        {
            // Selects rows with a non-blank plain secret and a blank encrypted column; rows where
            // the encrypted column is NULL do not satisfy the equality tests and are not picked.
            string sql = @"SELECT FID, FAPPSECRET FROM T_BAS_LIGHTAPPS WHERE FAPPSECRET IS NOT NULL AND FAPPSECRET !='' and FAPPSECRET !=' ' and (FAPPSECRETEENCRP = '' or FAPPSECRETEENCRP = ' ')";
            return DBUtils.ExecuteDynamicObject(ctx, sql);
        }

        private List<SqlObject> EncryptDataAndParseSql(Context ctx, DynamicObjectCollection data, ICvpService cvpService)
        {
            List<SqlObject> lst = new List<SqlObject>();
            const string updateSql = "update T_BAS_LIGHTAPPS set FAPPSECRETEENCRP=@FAPPSECRETEENCRP where FID = @FID";
            foreach (DynamicObject obj in data)
            {
                List<SqlParam> param = new List<SqlParam>();
                // Encrypts each plain secret with the base-data key ID; the plain column itself is
                // left unchanged by the update.
                var dataBaseEnc = cvpService.EnCvp(ctx, "BAS_BaseDataEncryptId", ObjectUtils.GetString(obj["FAPPSECRET"]));
                param.Add(new SqlParam("@FAPPSECRETEENCRP", KDDbType.String, dataBaseEnc));
                // Each update targets its row by FID, so each selected row gets exactly one
                // statement.
                param.Add(new SqlParam("@FID", KDDbType.Int64, obj["FID"]));
                SqlObject so = new SqlObject(updateSql, param);
                lst.Add(so);
            }
            return lst;
        }
        #endregion
    }
}
