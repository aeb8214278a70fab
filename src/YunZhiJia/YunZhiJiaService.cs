/*
 * Implements IYunZhiJiaService around the BOS_XunTongConfig system parameter, which holds the
 * enterprise id (EID), team credentials, per-scope keys and messaging flags. Secrets are encrypted
 * and decrypted by YunZhiJiaAccessService with the database id as key material, so the write path
 * (SaveYZJConfig) and the read path (GetYunZhiJiaInfo) must agree on FDBID and CKIsEncrpyt.
 * Initialize is the bootstrap path. It gets a key and a team check for the licensed product
 * instance, works out a host URL, writes the key file under App_Data with a Base64 copy in user
 * parameters, saves the config and records a history row that IsAutoConfigure looks for. Other
 * methods map remote open ids to local users in T_SEC_XTUSERMAP, call remote license endpoints and
 * check their RSA signatures, validate and forward reporting data, and queue progress bill configs
 * for sync. Most public methods report failure through result objects, logging the exception
 * rather than throwing it.
 */
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.BusinessEntity.CloudPlatform;
using Kingdee.BOS.BusinessEntity.YunZhiJia.Access;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDHttpUtility;
using Kingdee.BOS.Log;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Transactions;
using System.Web;
using Kingdee.BOS.Core.YunZhiJia;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Msg.UnifiedProcessModel;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.App.Core.Messages.XunTong;
using Kingdee.BOS.Core.Validation;


namespace Kingdee.BOS.App.Core.YunZhiJia
{
    /// <summary>
    /// 云之家服务
    /// </summary>
    public class YunZhiJiaService : IYunZhiJiaService
    {
        #region 私有方法

        /// <summary>
        /// 获取云之家配置信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public YunZhiJiaInfo GetYunZhiJiaInfo(Context ctx)
        {
            // The result and its teamInfo and KeyInfo sub-objects are created up front. Callers
            // therefore get non-null teamInfo and KeyInfo even when no config is stored and the
            // empty shell is returned.
            YunZhiJiaInfo yunZhiJiaInfoParameter = new YunZhiJiaInfo();
            yunZhiJiaInfoParameter.teamInfo = new YunZhiJiaTeamInfo();
            yunZhiJiaInfoParameter.KeyInfo = new YZJKeyInfo();
            // The parameter is loaded with zero org, account and user arguments. A null result
            // means the config form has never been saved; every field is then left at its default
            // and no key file work is done.
            DynamicObject xuntongConfig = ServiceFactory.GetSystemParameterService(ctx).Load(
                ctx, 0, 0, "BOS_XunTongConfig", 0, false);

            if (xuntongConfig != null)
            {
                yunZhiJiaInfoParameter.EID = ObjectUtils.GetString(xuntongConfig["FEID"]);
                yunZhiJiaInfoParameter.Name = ObjectUtils.GetString(xuntongConfig["FEName"]);
                // The key file is named after the EID under App_Data. For example, EID 10109 gives
                // App_Data/10109.key. Initialize writes the same name, and the restore step below
                // relies on it.
                yunZhiJiaInfoParameter.KeyFilePath = PathUtils.GetPhysicalPath("App_Data", string.Format("{0}.key", yunZhiJiaInfoParameter.EID));
                yunZhiJiaInfoParameter.IsPrivate = ObjectUtils.Object2Bool(xuntongConfig["FIsPrivate"]);
                // GetNewKeys catches and logs its own errors. A decryption failure therefore
                // yields a partly filled YZJKeyInfo here, not an exception.
                yunZhiJiaInfoParameter.KeyInfo = GetNewKeys(ctx, xuntongConfig);
                yunZhiJiaInfoParameter.CloudServiceHost = ObjectUtils.GetString(xuntongConfig["FCloudServiceHost"]);
                yunZhiJiaInfoParameter.Contact = ObjectUtils.GetString(xuntongConfig["FContacts"]);
                // The Contains checks guard properties the loaded object type may not have. A
                // missing FIsDefaultTeam reads as false and a missing FDBID as an empty string.
                yunZhiJiaInfoParameter.IsDefalutTeam = xuntongConfig.Contains("FIsDefaultTeam") ? ObjectUtils.Object2Bool(xuntongConfig["FIsDefaultTeam"]) : false;
                yunZhiJiaInfoParameter.DBID = xuntongConfig.Contains("FDBID") ? ObjectUtils.GetString(xuntongConfig["FDBID"]) : string.Empty;
                var isSendMsg = ObjectUtils.Object2Bool(xuntongConfig["FEnabled"]);
                // The stored FEnabled flag only counts when the saved FDBID is empty or equal to
                // the current database. For example, ctx.DBId "A" with saved "B" and FEnabled true
                // gives IsSendMsg false, while saved "A" or an empty value keeps true.
                yunZhiJiaInfoParameter.IsSendMsg = IsSendMsg(ctx.DBId, yunZhiJiaInfoParameter.DBID, isSendMsg);
                yunZhiJiaInfoParameter.Mail = ObjectUtils.GetString(xuntongConfig["FEmail"]);
                yunZhiJiaInfoParameter.Phone = ObjectUtils.GetString(xuntongConfig["FMobileNumber"]);
                yunZhiJiaInfoParameter.MsgStatusServerUrl = ObjectUtils.GetString(xuntongConfig["FMsgStatusServerUrl"]);
                yunZhiJiaInfoParameter.ConnectServerURL = ObjectUtils.GetString(xuntongConfig["FConnectServerURL"]);
                yunZhiJiaInfoParameter.ScopeConflictIntersect = ObjectUtils.Object2Bool(xuntongConfig["FScopeConflictIntersect"]);
                yunZhiJiaInfoParameter.PushAllUser = ObjectUtils.Object2Bool(xuntongConfig["FPushAllUser"]);
                yunZhiJiaInfoParameter.PushNotification = ObjectUtils.Object2Bool(xuntongConfig["FPushNotification"]);
                yunZhiJiaInfoParameter.PushUrl = ObjectUtils.GetString(xuntongConfig["FPushUrl"]);
                yunZhiJiaInfoParameter.ConnectContentType = ObjectUtils.GetString(xuntongConfig["FConnectContentType"]);
                // Team credentials come from the same row. GetTeamInfo applies fixed defaults for
                // blank client values and decrypts the rest when CKIsEncrpyt is set.
                yunZhiJiaInfoParameter.teamInfo = GetTeamInfo(ctx, xuntongConfig);
                if (xuntongConfig.Contains("FYZJVersion"))
                {
                    // An empty version string maps to YZJVersion.None. Any other text goes through
                    // Enum.Parse, which accepts both names and the numeric text that SaveYZJConfig
                    // stores. Text it cannot parse throws, and this method has no catch around it.
                    yunZhiJiaInfoParameter.YZJVersion = ObjectUtils.IsNullOrEmpty(ObjectUtils.GetString(xuntongConfig["FYZJVersion"])) ? YZJVersion.None : (YZJVersion)Enum.Parse(typeof(YZJVersion), ObjectUtils.GetString(xuntongConfig["FYZJVersion"]));
                }
                // These three flags are written by SaveYZJConfig under the same property names, as
                // the unified-process start and approval switches and the notify-center switch.
                yunZhiJiaInfoParameter.StartUnifiedProcessFlg = ObjectUtils.Object2Bool(xuntongConfig["StartYZJUnifiedProc"]);
                yunZhiJiaInfoParameter.AgreetUnifiedProcessFlg = ObjectUtils.Object2Bool(xuntongConfig["AgreetYZJUnifiedProc"]);
                yunZhiJiaInfoParameter.SendMsgToNotifyCenter = ObjectUtils.Object2Bool(xuntongConfig["SendMsgToNotifyCenter"]);

                // When this server has no key file, it is rebuilt from the Base64 copy that
                // Initialize saved in user parameters under the bare file name, such as
                // "10109.key", with org -1. This lets another application server that shares the
                // database recreate the file.
                if (!File.Exists(yunZhiJiaInfoParameter.KeyFilePath))
                {
                    // 从用户参数数据库存储的密钥获取
                    var yZJKey = ServiceHelper.GetService<IUserParameterService>().Load(ctx, Path.GetFileName(yunZhiJiaInfoParameter.KeyFilePath), -1, "");
                    if (!string.IsNullOrEmpty(yZJKey))
                    {
                        // FromBase64String throws on text that is not valid Base64. It sits
                        // outside the try below, so such a failure reaches the caller of
                        // GetYunZhiJiaInfo.
                        var keybytes = Convert.FromBase64String(yZJKey);
                        FileStream writeFs = null;
                        try
                        {
                            // OpenOrCreate does not truncate, but this branch only runs when the
                            // file did not exist, so the bytes go into a new file. A write error
                            // is only logged, and the config is still returned; the next call
                            // tries again because the file is still missing.
                            writeFs = new FileStream(yunZhiJiaInfoParameter.KeyFilePath, FileMode.OpenOrCreate);
                            writeFs.Write(keybytes, 0, keybytes.Length);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("YunZhiJiaService.GetYunZhiJiaInfo.WriteKey", ex.Message, ex);
                        }
                        finally
                        {
                            if (writeFs != null)
                                writeFs.Close();
                        }
                    }
                }
            }
            // Keys and team values in the result are plain text. Callers pass them to
            // SaveYZJConfig, which encrypts them again.
            return yunZhiJiaInfoParameter;
        }
        /// <summary>
        /// Builds the team credentials from the config row. The CKIsEncrpyt text goes through
        /// bool.TryParse, so a missing or unparsable value leaves encryptFlg false and stored
        /// values are used as they are. SaveYZJConfig always writes true there, so rows it saved
        /// are decrypted. Any exception is logged and the partly filled info is returned.
        /// </summary>
        private YunZhiJiaTeamInfo GetTeamInfo(Context ctx, DynamicObject xuntongConfig)
        {
            var info = new YunZhiJiaTeamInfo();
            try
            {
                var encryptFlg = false;
                bool.TryParse(ObjectUtils.GetString(xuntongConfig["CKIsEncrpyt"]), out encryptFlg);
                // FDBID is the database id the secrets were encrypted with. It is read without a
                // Contains check here, unlike in GetYunZhiJiaInfo.
                var dbid = ObjectUtils.GetString(xuntongConfig["FDBID"]);
                bool isPrivate = ObjectUtils.Object2Bool(xuntongConfig["FIsPrivate"]);
                // Private and public deployments each have their own fixed defaults for a blank
                // app key, app secret and client id. The gateway id and secret have no default and
                // stay blank when unset.
                if (isPrivate)
                {//独享项目加密后  反解密没有该属性 则赋初始值
                    // The default is checked before decryption. A blank stored value takes the
                    // fixed default as it is, and only a non-blank value goes through
                    // TeamParameterEncrypt. The client id is never decrypted because SaveYZJConfig
                    // stores it unencrypted.
                    info.ClientAppKey = ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(xuntongConfig["FCLIENTAPPKEY"])) ? "<PRIVATE_CLIENT_APP_KEY>" : TeamParameterEncrypt(ObjectUtils.GetString(xuntongConfig["FCLIENTAPPKEY"]), encryptFlg, dbid);
                    info.ClientAppSecret = ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(xuntongConfig["FCLIENTAPPSECRET"])) ? "<PRIVATE_CLIENT_APP_SECRET>" : TeamParameterEncrypt(ObjectUtils.GetString(xuntongConfig["FCLIENTAPPSECRET"]), encryptFlg, dbid);
                    info.ClientId = ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(xuntongConfig["FCLIENTID"])) ? "<PRIVATE_CLIENT_ID>" : ObjectUtils.GetString(xuntongConfig["FCLIENTID"]);
                    info.GateWayAppId = ObjectUtils.GetString(xuntongConfig["FGATEWAYAPPID"]);
                    info.GateWayAppSecret = TeamParameterEncrypt(ObjectUtils.GetString(xuntongConfig["FGATEWAYAPPSECRET"]), encryptFlg, dbid);
                }
                else
                {
                    info.ClientAppKey = ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(xuntongConfig["FCLIENTAPPKEY"])) ? "<PUBLIC_CLIENT_APP_KEY>" : TeamParameterEncrypt(ObjectUtils.GetString(xuntongConfig["FCLIENTAPPKEY"]), encryptFlg, dbid);
                    info.ClientAppSecret = ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(xuntongConfig["FCLIENTAPPSECRET"])) ? "<PUBLIC_CLIENT_APP_SECRET>" : TeamParameterEncrypt(ObjectUtils.GetString(xuntongConfig["FCLIENTAPPSECRET"]), encryptFlg, dbid);
                    info.ClientId = ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(xuntongConfig["FCLIENTID"])) ? "<PUBLIC_CLIENT_ID>" : ObjectUtils.GetString(xuntongConfig["FCLIENTID"]);
                    info.GateWayAppId = ObjectUtils.GetString(xuntongConfig["FGATEWAYAPPID"]);
                    info.GateWayAppSecret = TeamParameterEncrypt(ObjectUtils.GetString(xuntongConfig["FGATEWAYAPPSECRET"]), encryptFlg, dbid);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BOS", "GetNewKeys Error:" + ex.Message, ex);
            }
            return info;
        }

        /// <summary>
        /// Returns the plain value. When encryptFlg is true the stored text is decrypted with the
        /// given database id, otherwise it is returned unchanged. Null or empty input comes back as
        /// is, with no DecryptPWD call.
        /// </summary>
        private string TeamParameterEncrypt(string dbvalue, bool encryptFlg, string dbid)
        {
            if (string.IsNullOrEmpty(dbvalue)) return dbvalue;
            if (encryptFlg)
            {
                var accessService = new YunZhiJiaAccessService();
                return accessService.DecryptPWD(dbvalue, dbid);
            }
            return dbvalue;
        }
        /// <summary>
        /// 获取与ERP关联的密钥
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="xunTongConfig"></param>
        /// <returns></returns>
        private YZJKeyInfo GetNewKeys(Context ctx, DynamicObject xunTongConfig)
        {
            // Decrypts the ten scope keys that SaveYZJConfig encrypted, each with the saved FDBID,
            // so they only decrypt against the database id they were saved under. If one
            // DecryptPWD call throws, the keys assigned before it keep their values, the later
            // ones stay at their defaults, and the error is logged.
            var keyFileInfo = new YZJKeyInfo();
            try
            {
                var access = new YunZhiJiaAccessService();
                // Missing FDBID gives an empty string as key material, which only matches values
                // encrypted with an empty database id.
                var dbid = xunTongConfig.Contains("FDBID") ? ObjectUtils.GetString(xunTongConfig["FDBID"]) : string.Empty;
                keyFileInfo.TimeHelp = access.DecryptPWD(ObjectUtils.GetString(xunTongConfig["FTimeHelp"]), dbid);
                keyFileInfo.SingIn = access.DecryptPWD(ObjectUtils.GetString(xunTongConfig["FSingIn"]), dbid);
                keyFileInfo.Meeting = access.DecryptPWD(ObjectUtils.GetString(xunTongConfig["FMeeting"]), dbid);
                keyFileInfo.LinkApp = access.DecryptPWD(ObjectUtils.GetString(xunTongConfig["FLinkApp"]), dbid);
                keyFileInfo.ReadAndWrite = access.DecryptPWD(ObjectUtils.GetString(xunTongConfig["FReadAndWrite"]), dbid);
                keyFileInfo.IMService = access.DecryptPWD(ObjectUtils.GetString(xunTongConfig["FIMService"]), dbid);
                keyFileInfo.FileUpLoad = access.DecryptPWD(ObjectUtils.GetString(xunTongConfig["FFileUpLoad"]), dbid);
                keyFileInfo.ReadOnly = access.DecryptPWD(ObjectUtils.GetString(xunTongConfig["FReadOnly"]), dbid);
                keyFileInfo.Linkspace = access.DecryptPWD(ObjectUtils.GetString(xunTongConfig["FLinkspace"]), dbid);
                keyFileInfo.SSOInfo = access.DecryptPWD(ObjectUtils.GetString(xunTongConfig["FSSOINFO"]), dbid);
            }
            catch (Exception ex)
            {
                Logger.Error("BOS", "GetNewKeys Error:" + ex.Message, ex);
            }
            return keyFileInfo;
        }
        #endregion

        #region 公共

        /// <summary>
        /// Bootstraps the config from the product license. A stored EID ends the method at once
        /// with success, so re-running never replaces a configured team. ErrorCode 1 means no
        /// product instance id, 2 a failed key request and 3 a failed team lookup. Later failures
        /// keep ErrorCode 0 and only set Successful false and Message. In order, the key request
        /// supplies the EID and key bytes, the host comes from the public-cloud lookup or a
        /// localhost fallback, the config is saved, and a history row is written.
        /// </summary>
        public ResultInfo<YunZhiJiaInfo> Initialize(Context ctx)
        {
            // This call runs outside the try, so an exception while reading the config, such as an
            // unparsable version, reaches the caller instead of becoming a failed result.
            var info = this.GetYunZhiJiaInfo(ctx);
            var result = new ResultInfo<YunZhiJiaInfo>(string.Empty, info, true);
            try
            {
                if (!string.IsNullOrEmpty(info.EID))
                {
                    result.Result = info;
                    return result;
                }

                // The licensed product from the current product model. Its
                // K3CloudProductInstanceID drives the key, team and instance lookups below.
                var product = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
                if (string.IsNullOrEmpty(product.K3CloudProductInstanceID))
                {
                    result.ErrorCode = 1;
                    result.Message = ResManager.LoadKDString("没有找到许可文件，不能初始化。请先在管理中心导入许可文件！", "002002000003925", SubSystemType.BOS);
                    result.Successful = false;
                    return result;
                }
                // Calls go through ServiceFactory instead of this instance, so whatever
                // IYunZhiJiaService is registered handles GetKey, ShowTeam, GetProductInstanceInfo
                // and SaveYZJConfig.
                var keyResult = ServiceFactory.GetYunZhiJiaService(ctx).GetKey(ctx, product.K3CloudProductInstanceID);
                if (!keyResult.Successful)
                {
                    result.ErrorCode = 2;
                    result.Message = keyResult.Message;
                    result.Successful = false;
                    return result;
                }

                // Only the success of ShowTeam is checked; its data is not used further here.
                var teamResult = ServiceFactory.GetYunZhiJiaService(ctx).ShowTeam(ctx, product.K3CloudProductInstanceID);
                if (!teamResult.Successful)
                {
                    result.ErrorCode = 3;
                    result.Message = teamResult.Message;
                    result.Successful = false;
                    return result;
                }
                if (product == null || string.IsNullOrEmpty(product.K3CloudProductInstanceID))
                {
                    result.Message = "no prod_inst_code";
                    return result;
                }


                // GetProductInstanceInfo keeps successful results in user parameters per instance
                // id, so only the first call for an instance reaches the license service.
                var instRes = ServiceFactory.GetYunZhiJiaService(ctx).GetProductInstanceInfo(ctx, product.K3CloudProductInstanceID);
                if (instRes.Successful)
                {
                    if (product.IsPublicCloud)
                    {
                        //为了兼容公有云，需要调用托管中心接口 返回json数据
                        var tid = instRes.Result.data.tid;
                        var cloudUrlResult = GetPublicProductCloudUrl(ctx, tid);
                        if (cloudUrlResult.Success && cloudUrlResult.Domain.Count > 0)
                        {
                            info.CloudServiceHost = UpdatePubblicHostUrl(cloudUrlResult.Domain[0]);
                        }
                    }
                }

                // Fallback when neither the stored config nor the public lookup gave a host.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.CloudServiceHost))
                {
                    info.CloudServiceHost = "http://localhost/k3cloud/";
                }

                // The EID comes from the key service response and becomes the key file name and
                // the history row's EID.
                string eid = keyResult.Result.data.eid;
                info.EID = eid;
                string name;
                // The enterprise name is the context's custom name when set, otherwise the product
                // custom name from the data center service.
                if (!string.IsNullOrEmpty(ctx.CustomName))
                {
                    name = ctx.CustomName;
                }
                else
                {
                    name = ServiceFactory.GetDataCenterService(ctx).GetProductCustomName(ctx);
                }
                info.Name = name;
                // Marks this team as the one bound to the license. GetYunZhiJiaInfo reads it back
                // from FIsDefaultTeam.
                info.IsDefalutTeam = true;
                byte[] keyBinary = keyResult.Result.data.KeyBinary;
                // The key file and its Base64 copy in user parameters are written only when the
                // file is absent, under the same bare file name that GetYunZhiJiaInfo uses to
                // restore it. An existing file for this EID is left as is, and so is its stored
                // copy.
                string filaName = PathUtils.GetPhysicalPath("App_Data", string.Format("{0}.key", eid));
                if (!File.Exists(filaName))
                {
                    File.WriteAllBytes(filaName, keyBinary);
                    // 将密钥存储到数据库用户参数
                    ServiceFactory.GetUserParameterService(ctx).Save(ctx, Path.GetFileName(filaName), -1, keyResult.Result.data.key, "", true);
                }
                // Scope keys are requested by product registration number and YZJSecret.Alias. An
                // errcode of 0 replaces KeyInfo. Any other code is only logged, and KeyInfo keeps
                // the keys already decrypted from the stored config, which are empty on a first
                // setup.
                var simpleProductInfo = ServiceFactory.GetDataCenterService(ctx).GetSimpleProductInfo(ctx);
                if (!ObjectUtils.IsNullOrEmpty(simpleProductInfo))
                {
                    var ProductRegNO = simpleProductInfo.ProductRegNO;
                    var alias = YZJSecret.Alias;
                    var result_GetKeys = ServiceFactory.GetYunZhiJiaAccessService(ctx).GetNewkeyBySN(ProductRegNO, alias);
                    if (result_GetKeys.errcode == 0)
                    {
                        info.KeyInfo = result_GetKeys.data;
                    }
                    else
                    {
                        Logger.Info("BOS Initialize", result_GetKeys.description);
                    }
                }
                // Persists everything gathered above. A failed save turns the result unsuccessful
                // with the save message, but the method goes on.
                var operationResult = ServiceFactory.GetYunZhiJiaService(ctx).SaveYZJConfig(ctx, info);
                if (!operationResult.Successful)
                {
                    result.Successful = false;
                    result.Message = operationResult.Message;
                    Logger.Info("BOS SaveYZJConfig Error", operationResult.Message);
                }
                // The history row is inserted whether or not the save succeeded. IsAutoConfigure
                // treats a row with this EID and instance id as proof of automatic setup.
                InsertInitializerHisitory(ctx, eid, product.K3CloudProductInstanceID);

            }
            catch (Exception ex)
            {
                // Any exception after the config load, including failed history inserts or network
                // errors, becomes a failed result with the exception message.
                result.Successful = false;
                result.Message = ex.Message;
                Logger.Error("devtest Initialize", ex.Message, ex);
            }
            return result;
        }

        public ResultInfo<YunZhiJiaUserExist> CheckUserExist(Context ctx, string phone, int type)
        {
            // Delegates to YunZhiJiaHelper; the context is not passed on.
            return YunZhiJiaHelper.CheckUserExist(phone, type);
        }
        /// <summary>
        /// 保存配置项方法
        /// </summary>
        /// <param name="info"></param>
        [Obsolete("SaveConfig is Obsolete,Use SaveYZJConfig")]
        public void SaveConfig(Context ctx, YunZhiJiaInfo info)
        {
            // The operation result of SaveYZJConfig is discarded, so callers of this wrapper
            // cannot see a failed save.
            SaveYZJConfig(ctx, info);
        }

        /// <summary>
        /// Writes info back into the BOS_XunTongConfig parameter, building a new object from the
        /// form metadata when none is stored. Team secrets and scope keys are encrypted with
        /// ctx.DBId, FDBID is set to ctx.DBId and CKIsEncrpyt to true, which is exactly what
        /// GetTeamInfo and GetNewKeys expect when reading. Blank URLs and content type fall back to
        /// configured defaults. A failed save returns the validation messages; an exception becomes
        /// a failed result.
        /// </summary>
        public ResultInfo SaveYZJConfig(Context ctx, YunZhiJiaInfo info)
        {
            var saveResult = new ResultInfo();
            saveResult.Successful = true;
            try
            {
                var accessService = new YunZhiJiaAccessService();
                var sps = ServiceFactory.GetSystemParameterService(ctx);
                var metadata = ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BOS_XunTongConfig", true) as FormMetadata;
                var dyObject = ServiceFactory.GetSystemParameterService(ctx).Load(
                    ctx, 0, 0, "BOS_XunTongConfig", 0, false);

                // With no stored parameter, a fresh object of the form's dynamic type is filled
                // and saved, which creates the config.
                if (dyObject == null)
                {
                    dyObject = new DynamicObject(metadata.BusinessInfo.GetDynamicObjectType());
                }
                // Null sub-objects are replaced on the caller's info, so the caller sees empty
                // teamInfo and KeyInfo after the call instead of null.
                if (info.teamInfo == null)
                {
                    info.teamInfo = new YunZhiJiaTeamInfo();
                }
                if (info.KeyInfo == null)
                {
                    info.KeyInfo = new YZJKeyInfo();
                }
                // A blank send URL, status URL or push URL falls back to the matching
                // KDConfiguration value, and a blank content type to "application/json".
                dyObject["FConnectServerURL"] = !ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.ConnectServerURL) ? info.ConnectServerURL : KDConfiguration.Current.YunZhiJiaPubSendUrl;
                dyObject["FConnectContentType"] = !ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.ConnectContentType) ? info.ConnectContentType : "application/json";
                dyObject["FMsgStatusServerUrl"] = !ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.MsgStatusServerUrl) ? info.MsgStatusServerUrl : KDConfiguration.Current.YunZhiJiaMsgStatusUrl;
                dyObject["FEID"] = info.EID;
                dyObject["FEmail"] = info.Mail;
                dyObject["FContacts"] = info.Contact;
                dyObject["FMobileNumber"] = info.Phone;
                dyObject["FEName"] = info.Name;
                dyObject["FPushUrl"] = !ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.PushUrl) ? info.PushUrl : KDConfiguration.Current.YunZhiJiaK3ClousPushUrl; ;
                // GetString stores a null host as text rather than null, the same as
                // GetYunZhiJiaInfo reads it.
                dyObject["FCloudServiceHost"] = ObjectUtils.GetString(info.CloudServiceHost);
                dyObject["FEnabled"] = info.IsSendMsg;
                // FDBID is always the current database. After saving, IsSendMsg on this database
                // honours FEnabled, while another database reading the same row sees messaging as
                // disabled.
                dyObject["FDBID"] = ctx.DBId;
                dyObject["FScopeConflictIntersect"] = info.ScopeConflictIntersect;
                dyObject["FPushAllUser"] = info.PushAllUser;
                dyObject["FPushNotification"] = info.PushNotification;
                dyObject["FIsPrivate"] = info.IsPrivate;
                // Secrets are encrypted with ctx.DBId. GetTeamInfo later decrypts with the stored
                // FDBID, which is the same value set above. The client id and gateway app id stay
                // plain.
                dyObject["FCLIENTAPPKEY"] = accessService.EncryptPWD(info.teamInfo.ClientAppKey, ctx.DBId);
                dyObject["FCLIENTAPPSECRET"] = accessService.EncryptPWD(info.teamInfo.ClientAppSecret, ctx.DBId);
                dyObject["FCLIENTID"] = info.teamInfo.ClientId;
                dyObject["FGATEWAYAPPID"] = info.teamInfo.GateWayAppId;
                dyObject["FGATEWAYAPPSECRET"] = accessService.EncryptPWD(info.teamInfo.GateWayAppSecret, ctx.DBId);
                // Tells GetTeamInfo that the team values written above are encrypted and need
                // DecryptPWD on the way back.
                dyObject["CKIsEncrpyt"] = true;
                if (dyObject.Contains("FYZJVersion"))
                {
                    // The version is stored as its int value. GetYunZhiJiaInfo parses that numeric
                    // text back with Enum.Parse, and an empty version is written as None.
                    dyObject["FYZJVersion"] = ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.YZJVersion) ? (int)YZJVersion.None : (int)info.YZJVersion;
                }
                dyObject["StartYZJUnifiedProc"] = info.StartUnifiedProcessFlg;
                dyObject["AgreetYZJUnifiedProc"] = info.AgreetUnifiedProcessFlg;
                dyObject["SendMsgToNotifyCenter"] = info.SendMsgToNotifyCenter;
                // Besides encrypting the ten scope keys, this block sets info.DBID to the current
                // database, so the caller's object records which database the keys were encrypted
                // for.
                if (!ObjectUtils.IsNullOrEmpty(info.KeyInfo))
                {
                    var key = info.KeyInfo;
                    info.DBID = ctx.DBId;
                    dyObject["FReadOnly"] = accessService.EncryptPWD(key.ReadOnly, info.DBID);
                    dyObject["FReadAndWrite"] = accessService.EncryptPWD(key.ReadAndWrite, info.DBID);
                    dyObject["FSingIn"] = accessService.EncryptPWD(key.SingIn, info.DBID);
                    dyObject["FTimeHelp"] = accessService.EncryptPWD(key.TimeHelp, info.DBID);
                    dyObject["FFileUpLoad"] = accessService.EncryptPWD(key.FileUpLoad, info.DBID);
                    dyObject["FMeeting"] = accessService.EncryptPWD(key.Meeting, info.DBID);
                    dyObject["FLinkApp"] = accessService.EncryptPWD(key.LinkApp, info.DBID);
                    dyObject["FIMService"] = accessService.EncryptPWD(key.IMService, info.DBID);
                    dyObject["FLinkspace"] = accessService.EncryptPWD(key.Linkspace, info.DBID);
                    dyObject["FSSOINFO"] = accessService.EncryptPWD(key.SSOInfo, info.DBID);
                }

                // Saves through the system parameter service with zero org, account and user, the
                // same scope the Load calls in this class use.
                IOperationResult operationResult = sps.Save(
                    ctx, metadata.BusinessInfo, dyObject, 0, 0, true, 0, "");

                if (!operationResult.IsSuccess)
                {
                    string msg = string.Empty;
                    // Validation errors are joined one per line; errors "A" and "B" give "A",
                    // newline, "B", newline.
                    foreach (ValidationErrorInfo item in operationResult.ValidationErrors)
                    {
                        msg += string.Format("{0}{1}", item.Message, Environment.NewLine);
                    }

                    saveResult.Successful = false;
                    saveResult.Message = msg;
                }
                else
                {
                    // The message schedule is switched only after a successful save, so a failed
                    // save leaves the schedule as it was.
                    SetSendMsgScheduleService(ctx, info.IsSendMsg);
                }
                // With IsShowAllXTMessage on, the EID, name and DBID of every save are logged.
                if (KDConfiguration.Current.IsShowAllXTMessage)
                {
                    Logger.Info("Kingdee.BOS.App.Core.YunZhiJia.YunZhiJiaService.SaveConfig", string.Format("EID:{0} Name:{1} DBID:{2}", info.EID, info.Name, info.DBID));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Kingdee.BOS.App.Core.YunZhiJia.YunZhiJiaService.SaveConfig", ex.Message, ex);
                saveResult.Successful = false;
                saveResult.Message = ex.Message;
            }
            return saveResult;
        }

        /// <summary>
        /// 保存移动轻应用配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public XTResultData<string> SaveConfigToLightMC(Context ctx, YunZhiJiaConfig info)
        {
            // Posts the light-app config as JSON to the rule update endpoint under MCloudOpenAPI,
            // adding a trailing slash to the base when it is missing, so both "base" and "base/"
            // give "base/kdclightservice/...". The client id and secret go in the query string. On
            // success the deserialized response replaces result entirely.
            XTResultData<string> result = new XTResultData<string>();
            result.success = false;
            var marketUrl = KDConfiguration.Current.MCloudOpenAPI;
            if (!marketUrl.EndsWith("/"))
            {
                marketUrl = string.Concat(marketUrl, "/");
            }

            var url = string.Format("{0}kdclightservice/rule/update?client_id={1}&client_secret={2}", marketUrl, "<MCLOUD_CLIENT_ID>", "<MCLOUD_CLIENT_SECRET>");
            var response = string.Empty;
            var param = KDObjectConverter.SerializeObject(info);
            try
            {
                var data = Encoding.UTF8.GetBytes(param);
                response = RequestUtility.HttpPost(url, data, "application/json", 0);
                result = KDObjectConverter.DeserializeObject<XTResultData<string>>(response);
            }
            catch (WebException ex)
            {
                // An HTTP 400 body, or the exception text for other errors, is read into response.
                // Only the request JSON and the exception are logged, and result stays as
                // initialised, with success false and no message.
                HttpWebResponse wresp = ex.Response as HttpWebResponse;
                if (wresp != null && wresp.StatusCode == HttpStatusCode.BadRequest)
                {
                    using (var stream = ex.Response.GetResponseStream())
                    using (var sr = new System.IO.StreamReader(stream))
                        response = sr.ReadToEnd();
                }
                else
                {
                    response = ex.Message;
                }
                Logger.Info("SaveConfigToLightMC", param);
                Logger.Error("SaveConfigToLightMC", ex.Message, ex);
            }
            catch (Exception ex)
            {
                // For any other exception the result gets errorCode 404 and a message that
                // includes response. If deserialization failed, response holds the raw body; if
                // the post itself failed, it is still empty.
                result.errorCode = 404;
                Logger.Info("SaveConfigToLightMC", param);
                Logger.Error("SaveConfigToLightMC", ex.Message, ex);
                result.message = string.Format(ResManager.LoadKDString("访问云平台网络期间发生错误，详细信息：{0}。", "002024030031737", SubSystemType.BOS), response);
                return result;
            }
            return result;
        }
        /// <summary>
        /// 获取移动轻应用
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public XTResultData<LightAppLicInfo<string>> GetLightAppLicInfo(Context ctx, List<string> appIds, string eid = "", string token = "")
        {
            // Fetches license info for the given app ids. When eid or token is missing, both come
            // from the stored config. The ReadOnly key is preferred and ReadAndWrite is the
            // fallback; with neither, the call fails before any network request. A successful
            // response is kept only if its content verifies against the embedded RSA public key.
            // Otherwise success is cleared and a tampering message is set.
            XTResultData<LightAppLicInfo<string>> result = new XTResultData<LightAppLicInfo<string>>();
            result.data = new LightAppLicInfo<string>();
            ReportResult<Token> tokenResult = null;
            YunZhiJiaInfo currentInfo = null;
            result.success = false;
            string response = string.Empty;
            string jsonResult = string.Empty;

            try
            {
                // Either value being blank triggers full derivation, which replaces both the eid
                // and any token the caller passed.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(eid) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(token))
                {
                    currentInfo = ServiceFactory.GetService<IYunZhiJiaService>(ctx).GetYunZhiJiaInfo(ctx);
                    // Checks for a loaded config with keys and an EID before any token request.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(currentInfo) || ObjectUtils.IsNullOrEmpty(currentInfo.KeyInfo) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(currentInfo.EID))
                    {
                        result.success = false;
                        result.message = ResManager.LoadKDString("无法获取云之家配置，请先进行配置!", "002002030032214", SubSystemType.BOS);
                        return result;
                    }
                    eid = currentInfo.EID;
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(currentInfo.KeyInfo.ReadOnly))
                    {
                        tokenResult = ServiceFactory.GetService<IYunZhiJiaAccessService>(ctx).GetGroupAccessToken(ctx, SecretType.ReadOnly);
                        token = tokenResult.data.accessToken;
                    }
                    else if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(currentInfo.KeyInfo.ReadAndWrite))
                    {
                        tokenResult = ServiceFactory.GetService<IYunZhiJiaAccessService>(ctx).GetGroupAccessToken(ctx, SecretType.ReadAndWrite);
                        token = tokenResult.data.accessToken;
                    }
                    else
                    {
                        result.success = false;
                        result.message = ResManager.LoadKDString("无法获取云之家密钥，请先进行配置!", "002002030033713", SubSystemType.BOS);
                        return result;
                    }

                    // The token is taken from a successful result; a failed token request returns
                    // its error without calling the license endpoint.
                    if ((tokenResult != null) && tokenResult.success)
                    {
                        token = tokenResult.data.accessToken;
                    }
                    else
                    {
                        result.success = false;
                        result.message = tokenResult.error;
                        return result;
                    }
                }
                // Reached with both values present, either supplied or derived.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(eid) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(token))
                {

                    // The base URL is normalised with a trailing slash, the same as in
                    // SaveConfigToLightMC.
                    var marketUrl = KDConfiguration.Current.MCloudOpenAPI;
                    if (!marketUrl.EndsWith("/"))
                    {
                        marketUrl = string.Concat(marketUrl, "/");
                    }
                    var url = string.Format("{0}kdclightservice/license/info?client_id={1}&client_secret={2}", marketUrl, "<MCLOUD_CLIENT_ID>", "<MCLOUD_CLIENT_SECRET>");
                    var param = new Dictionary<string, object>{
                            { "eid", eid }
                            ,{ "appIds", appIds }
                            ,{ "accessToken",token}
                    };
                    jsonResult = KDObjectConverter.SerializeObject(param);
                    var data = Encoding.UTF8.GetBytes(jsonResult);
                    response = RequestUtility.HttpPost(url, data, "application/json", 0);
                    var resultTemp = KDObjectConverter.DeserializeObject<XTResultData<LightAppLicInfo<string>>>(response);
                    // Status fields are copied at once, but content and signData are copied only
                    // after the signature check below.
                    result.success = resultTemp.success;
                    result.message = resultTemp.message;
                    result.errorCode = resultTemp.errorCode;
                    // 验签
                    if (result.success)
                    {
                        // Verification runs only when the service reported success. On a match,
                        // content and signData are copied into result.data; on a mismatch, data
                        // stays empty and success becomes false.
                        if (!KDRSAUtli.VerifySign("<RSAKeyValue><Modulus>vM0eSdj06Q8gdXtyqGMYhkQoA88WdsUlf+QRvRayMHj7K79lk6rYTlow5o1nWfaiYKXZpMe3l+UxRnFl4rAJ7cZ6U+IIHa+j1dr8a+pIdaisRaWG3xjGM2AFJ7UnXRH2wAEv4Qjo34HU1GNtE04fSdgpvgJQdhtUPYhH0Fi5px0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", resultTemp.data.content, resultTemp.data.signData, null))
                        {
                            result.success = false;
                            result.message = ResManager.LoadKDString("信息已经被串改，请重新获取!", "002002030032215", SubSystemType.BOS);
                        }
                        else
                        {
                            result.data.signData = resultTemp.data.signData;
                            result.data.content = resultTemp.data.content;
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // A WebException leaves success false and message unset. The 400 body or the error
                // text goes into response, but only the eid and the exception are logged.
                HttpWebResponse wresp = ex.Response as HttpWebResponse;
                if (wresp != null && wresp.StatusCode == HttpStatusCode.BadRequest)
                {
                    using (var stream = ex.Response.GetResponseStream())
                    using (var sr = new System.IO.StreamReader(stream))
                        response = sr.ReadToEnd();
                }
                else
                {
                    response = ex.Message;
                }
                Logger.Info("GetLightAppLicInfo", string.Format("eid:{0}", eid));
                Logger.Error("GetLightAppLicInfo", ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Any other exception, including a failed token request or a failed parse, returns
                // its message with success false.
                result.success = false;
                result.message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 占用许可
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public XTResultData<LightAppLicInfo<string>> GetLightAppLicOccupyInfo(Context ctx, LicOccupyParm param)
        {
            // Occupies a license for param.UserId. With IsDefault set, the token comes from the
            // stored config as in GetLightAppLicInfo, and the user's open id, phone and name are
            // filled from the user map. The caller's param object is changed in place and then
            // serialized as the request body. Signature checking is the same as in
            // GetLightAppLicInfo.
            XTResultData<LightAppLicInfo<string>> result = new XTResultData<LightAppLicInfo<string>>();
            result.data = new LightAppLicInfo<string>();
            YunZhiJiaInfo currentInfo = null;
            ReportResult<Token> tokenResult = null;
            string response = string.Empty;
            string paramJson = string.Empty;
            result.success = false;
            try
            {
                // Only this branch requests a token and loads currentInfo. The token block below
                // needs both.
                if (param.IsDefault)
                {
                    currentInfo = ServiceFactory.GetService<IYunZhiJiaService>(ctx).GetYunZhiJiaInfo(ctx);
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(currentInfo) || ObjectUtils.IsNullOrEmpty(currentInfo.KeyInfo) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(currentInfo.EID))
                    {
                        result.success = false;
                        result.message = ResManager.LoadKDString("无法获取云之家配置，请先进行配置!", "002002030032214", SubSystemType.BOS);
                        return result;
                    }
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(currentInfo.KeyInfo.ReadOnly))
                    {
                        tokenResult = ServiceFactory.GetService<IYunZhiJiaAccessService>(ctx).GetGroupAccessToken(ctx, SecretType.ReadOnly);
                    }
                    else if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(currentInfo.KeyInfo.ReadAndWrite))
                    {
                        tokenResult = ServiceFactory.GetService<IYunZhiJiaAccessService>(ctx).GetGroupAccessToken(ctx, SecretType.ReadAndWrite);
                    }
                    else
                    {
                        result.success = false;
                        result.message = ResManager.LoadKDString("无法获取云之家密钥，请先进行配置!", "002002030033713", SubSystemType.BOS);
                        return result;
                    }
                    // Looks up the map row for the one requested user id.
                    List<long> UserIds = new List<long>();
                    UserIds.Add(param.UserId);
                    var users = ServiceFactory.GetService<IUserXunTongService>(ctx).GetUserMapByLongUserId(ctx, UserIds);
                    if (users != null)
                    {
                        // If several map rows come back, the last one's open id, phone and name
                        // are kept.
                        foreach (var user in users)
                        {
                            param.openId = user.OpenId;
                            param.phone = user.Phone;
                            param.userName = user.UserName;
                        }
                    }
                }


                // The token and the stored EID are copied into param only when the token request
                // succeeded.
                if ((tokenResult != null) && tokenResult.success)
                {
                    param.accessToken = tokenResult.data.accessToken;
                    param.eid = currentInfo.EID;
                }
                else
                {
                    result.success = false;
                    result.message = tokenResult.error;
                    return result;
                }

                var marketUrl = KDConfiguration.Current.MCloudOpenAPI;
                if (!marketUrl.EndsWith("/"))
                {
                    marketUrl = string.Concat(marketUrl, "/");
                }
                var url = string.Format("{0}kdclightservice/license/occupy?client_id={1}&client_secret={2}", marketUrl, "<MCLOUD_CLIENT_ID>", "<MCLOUD_CLIENT_SECRET>");
                // The whole param object, including the token, eid and user fields set above,
                // becomes the JSON body.
                paramJson = KDObjectConverter.SerializeObject(param);
                var data = Encoding.UTF8.GetBytes(paramJson);
                response = RequestUtility.HttpPost(url, data, "application/json", 0);
                var resultTemp = KDObjectConverter.DeserializeObject<XTResultData<LightAppLicInfo<string>>>(response);
                result.success = resultTemp.success;
                result.message = resultTemp.message;
                result.errorCode = resultTemp.errorCode;
                // 验签
                if (result.success)
                {
                    // Only verified content reaches the result; result.data is replaced with a
                    // fresh object holding content and signature.
                    string content = resultTemp.data.content;
                    if (!KDRSAUtli.VerifySign("<RSAKeyValue><Modulus>vM0eSdj06Q8gdXtyqGMYhkQoA88WdsUlf+QRvRayMHj7K79lk6rYTlow5o1nWfaiYKXZpMe3l+UxRnFl4rAJ7cZ6U+IIHa+j1dr8a+pIdaisRaWG3xjGM2AFJ7UnXRH2wAEv4Qjo34HU1GNtE04fSdgpvgJQdhtUPYhH0Fi5px0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", content, resultTemp.data.signData, null))
                    {
                        result.success = false;
                        result.message = ResManager.LoadKDString("信息已经被串改，请重新获取!", "002002030032215", SubSystemType.BOS);
                    }
                    else
                    {
                        result.data = new LightAppLicInfo<string>();
                        result.data.signData = resultTemp.data.signData;
                        result.data.content = resultTemp.data.content;
                    }
                }
            }
            catch (WebException ex)
            {
                // As in GetLightAppLicInfo, a WebException only logs the eid, user id and
                // exception, and leaves the result unsuccessful with no message.
                HttpWebResponse wresp = ex.Response as HttpWebResponse;
                if (wresp != null && wresp.StatusCode == HttpStatusCode.BadRequest)
                {
                    using (var stream = ex.Response.GetResponseStream())
                    using (var sr = new System.IO.StreamReader(stream))
                        response = sr.ReadToEnd();
                }
                else
                {
                    response = ex.Message;
                }
                Logger.Info("GetLightAppLicOccupyInfo", string.Format("eid:{0} userId:{1}", param.eid, param.UserId));
                Logger.Error("GetLightAppLicOccupyInfo", ex.Message, ex);
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// 通过云之家账户、云之家密码进行身份验证
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public ResultInfo<YunZhiJiaAuthResult> Authentication(Context ctx, string userName, string password)
        {
            // Delegates the account name and password check to YunZhiJiaHelper; the context is not
            // used.
            return YunZhiJiaHelper.Authentication(userName, password);
        }

        /// <summary>
        /// 获取KEY
        /// </summary>
        /// <param name="prod_inst_code"></param>
        /// <returns></returns>
        public ResultInfo<YunZhiJiaKeyResult> GetKey(Context ctx, string prod_inst_code)
        {
            // Returns the key request result for a product instance, which both Initialize and
            // IsDefaultYunZhiJia read the EID from.
            return YunZhiJiaHelper.GetKey(ctx, prod_inst_code);
        }

        public ResultInfo<OpenIdResult> GetOpenIds(Context ctx, string prod_inst_code, string[] uids)
        {
            // Resolves the tenant id through the cached instance info, then asks the helper for
            // open ids of the given uids. A failed instance lookup returns its message with an
            // empty OpenIdResult and Successful false.
            var instanceResult = new OpenIdResult();
            var result = new ResultInfo<OpenIdResult>(string.Empty, instanceResult, false);
            var tidResult = ServiceFactory.GetYunZhiJiaService(ctx).GetProductInstanceInfo(ctx, prod_inst_code);
            if (!tidResult.Successful)
            {
                result.Message = tidResult.Message;
                return result;
            }
            var tid = tidResult.Result.data.tid;
            return YunZhiJiaHelper.GetOpenIds(ctx, tid, uids);
        }

        /// <summary>
        /// 获取产品信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="prod_inst_code"></param>
        /// <returns></returns>
        public ResultInfo<ProductInstanceInfo> GetProductInstanceInfo(Context ctx, string prod_inst_code)
        {
            // 如果本地有缓存,则直接调用缓存
            ResultInfo<ProductInstanceInfo> resultInfo = null;
            // Keeps the serialized ResultInfo in user parameters under "Product-" plus the
            // instance id, for example "Product-ABC", with org -1. A stored entry is returned as
            // is, and this method never refreshes it. Only successful results are saved, so a
            // failure is retried on the next call.
            IUserParameterService ups = ServiceFactory.GetUserParameterService(ctx);
            string key = string.Format("Product-{0}", prod_inst_code);
            int organizationId = -1;
            string xmlData = ups.Load(ctx, key, organizationId, "");
            if (!string.IsNullOrEmpty(xmlData))
            {
                // An entry that deserializes to null falls through to a fresh lookup.
                resultInfo = KDObjectConverter.DeserializeObject<ResultInfo<ProductInstanceInfo>>(xmlData);
            }
            if (resultInfo != null) { return resultInfo; }
            resultInfo = CloudErpLicHelper.GetProductInstance(ctx, prod_inst_code);
            //保存获取到的产品数据
            if (resultInfo.Successful)
            {
                ups.Save(ctx, key, organizationId, KDObjectConverter.SerializeObject(resultInfo), "", true);
            }
            return resultInfo;
        }
        /// <summary>
        /// 获取产品信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public ResultInfo<ProductInstanceInfo> GetProductInstanceInfo(Context ctx)
        {
            // Uses the current product's instance id. Without a product or an id, it returns an
            // unsuccessful result with a null Result and the text "no prod_inst_code".
            ResultInfo<ProductInstanceInfo> result = new ResultInfo<ProductInstanceInfo>(string.Empty, null, false);
            var product = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
            if (product == null || string.IsNullOrEmpty(product.K3CloudProductInstanceID))
            {
                result.Message = "no prod_inst_code";
                return result;
            }
            return GetProductInstanceInfo(ctx, product.K3CloudProductInstanceID);
        }

        public Boolean IsAutoConfigure(Context ctx)
        {
            // True only when a stored EID exists, the current product has an instance id, and
            // T_BAS_YUNZHIJIAINITIALIZER has a row for that exact pair, which Initialize inserts.
            // A team set up by hand, or initialised under another instance id, reads as false.
            var ys = ServiceFactory.GetYunZhiJiaService(ctx);
            var info = ys.GetYunZhiJiaInfo(ctx);
            if (string.IsNullOrWhiteSpace(info.EID)) { return false; }
            var product = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
            if (product == null || string.IsNullOrEmpty(product.K3CloudProductInstanceID))
            {
                return false;
            }
            var sql = "select FEID from T_BAS_YUNZHIJIAINITIALIZER where FEID=@FEID and FPRODUCTINSTANCEID=@FPRODUCTINSTANCEID";
            var parameters = new List<SqlParam>();
            parameters.Add(new SqlParam("@FEID", KDDbType.AnsiString, info.EID));
            parameters.Add(new SqlParam("@FPRODUCTINSTANCEID", KDDbType.AnsiString, product.K3CloudProductInstanceID));
            // One matching row is enough, so duplicate history rows do not matter.
            using (var reader = DBUtils.ExecuteReader(ctx, sql, parameters))
            {
                if (reader.Read())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 云之家是否是默认的
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public Boolean IsDefaultYunZhiJia(Context ctx)
        {
            // Compares the stored EID with the EID the key service returns for the licensed
            // instance. Each failing step logs a reason and returns false. The key request is made
            // on every call.
            var ys = ServiceFactory.GetYunZhiJiaService(ctx);
            var info = ys.GetYunZhiJiaInfo(ctx);
            if (string.IsNullOrWhiteSpace(info.EID))
            {
                Logger.Info("Bos IsDefaultYunZhiJia", "Config Eid is Empty");
                return false;
            }
            var product = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
            if (string.IsNullOrEmpty(product.K3CloudProductInstanceID))
            {
                Logger.Info("Bos IsDefaultYunZhiJia", "K3CloudProductInstanceID is Empty");
                return false;
            }
            var keyResult = ServiceFactory.GetYunZhiJiaService(ctx).GetKey(ctx, product.K3CloudProductInstanceID);
            if (!keyResult.Successful)
            {
                Logger.Info("Bos IsDefaultYunZhiJia", "keyResult is fail");
                return false;
            }
            var defaultEid = keyResult.Result.data.eid;
            var configEid = info.EID;
            // Plain string equality, so any difference in case or whitespace counts as not
            // default.
            if (defaultEid == configEid)
            {
                return true;
            }
            Logger.Info("Bos returnfalse", string.Format("defaultEid:{0} configEid:{1}", defaultEid, configEid));
            return false;
        }

        /// <summary>
        /// 更新云之家用户映射
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public ResultInfo UpdateYunZhiJiaUserMap(Context ctx)
        {
            // Rebuilds the open-id map for licensed users, and only for teams set up through
            // Initialize. Open ids are requested for every licensed user with a passport id. Each
            // returned pair becomes a map entry only when that licensed user has a phone. The
            // local user id comes from the phone lookup, with the license record's UserID as
            // fallback.
            var result = new ResultInfo(string.Empty, false);
            // 先检查配置项，以时否启用了自动化配置
            var ys = ServiceFactory.GetYunZhiJiaService(ctx);
            // A manually configured team ends here with an unsuccessful result and an explanatory
            // message, and no map is changed.
            var IsAuto = ys.IsAutoConfigure(ctx);
            if (!IsAuto)
            {
                result.Message = ResManager.LoadKDString("云之家是手工配置的，不能自动更新云之家用户映射", "002002000003924", SubSystemType.BOS);
                return result;
            }
            // 获取当前许可的用户
            var product = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
            var users = product.RegUsers; // 当前所有许可的用户
            // Users with a blank passport id are left out of the request, so they never get a map
            // entry from this method.
            var kdPassportIds = users.Where(u => !string.IsNullOrWhiteSpace(u.KDPassportId)).Select(u => u.KDPassportId).ToArray();
            var openIdResult = ys.GetOpenIds(ctx, product.K3CloudProductInstanceID, kdPassportIds);
            // 将获取到的映射更新
            if (openIdResult.Successful && openIdResult.Result.data != null && openIdResult.Result.data.open_id != null)
            {
                // 通过手机号反向获取k3cloud中userId
                var phoneList = users.Where(u => !string.IsNullOrWhiteSpace(u.Phone)).Select(a => a.Phone).ToList();
                // Keys of this dictionary are plain phone numbers, even when phones are stored
                // hashed, because GetUserIdByPhone translates hashes back.
                var UserIdByPhoneDict = GetUserIdByPhone(ctx, phoneList);
                var UserIdByEmail = GetUserIdByEmail(ctx, phoneList);
                // Entries from the second lookup are added only for keys the phone lookup did not
                // find, so a phone match always wins.
                foreach (var key in UserIdByEmail)
                {
                    if (!UserIdByPhoneDict.ContainsKey(key.Key))
                    {
                        UserIdByPhoneDict.Add(key.Key, key.Value);
                    }

                }
                var openIdList = openIdResult.Result.data.open_id;
                var userMapList = new List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo>();
                // Each pair in the response maps a passport id to an open id.
                foreach (var openIdItem in openIdList)
                {
                    var kdPassportId = openIdItem.Key;
                    var openId = openIdItem.Value;

                    // Matches on KDPassportId; the first licensed user with that id is used.
                    var userProductMap = users.FirstOrDefault(u => u.KDPassportId == kdPassportId);
                    if (userProductMap != null && !string.IsNullOrWhiteSpace(userProductMap.Phone))
                    {
                        var userMapInfo = new Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo();
                        userMapInfo.Phone = userProductMap.Phone;
                        // For example, phone 13800000000 found in T_SEC_USER as user 100050 maps
                        // to 100050; a phone with no local user keeps the license record's UserID.
                        userMapInfo.UserId = UserIdByPhoneDict.ContainsKey(userProductMap.Phone) ? UserIdByPhoneDict[userProductMap.Phone] : userProductMap.UserID;
                        userMapInfo.OpenId = openId;
                        userMapInfo.UserName = userProductMap.UserName;
                        userMapList.Add(userMapInfo);
                    }
                }
                var service = ServiceFactory.GetService<IUserXunTongService>(ctx);
                // All built entries go to the user map service in one call. A response with no
                // usable pairs passes an empty list.
                service.UpdateXunTongUserMap(ctx, userMapList);
            }
            else
            {// 访问异常 
                // An unsuccessful request, or a response without data or open_id, returns the
                // request message and changes no map.
                result.Message = openIdResult.Message;
                return result;
            }
            result.Successful = true;
            return result;
        }

        #region UpdateYunZhiJiaUserMap
        /// <summary>
        /// 更新云之家用户信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="persons"></param>
        /// <returns></returns>
        public ResultInfo UpdateYunZhiJiaUserMap(Context ctx, List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo> persons)
        {
            // Delegates to XunTongService with the caller's list.
            ResultInfo result = new XunTongService().UpdateYunZhiJiaUserMap(ctx, persons);
            return result;
        }
        #endregion

        /// <summary>
        /// 云之家组织机构查看
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="prod_inst_code"></param>
        /// <returns></returns>
        public ResultInfo<ShowTeamResult> ShowTeam(Context ctx, string prod_inst_code)
        {
            // Looks up the team for the instance code through YunZhiJiaHelper.Show; the context is
            // not passed on.
            var result = YunZhiJiaHelper.Show(prod_inst_code);
            return result;
        }

        [Obsolete("有通用方法 请使用PathUtils.GetPhysicalPath()")]
        private string GetKeyFilePath(string eid)
        {
            // Builds App_Data under the web root when an HTTP context exists, and under the app
            // domain base directory otherwise, with the file named after the EID plus ".key".
            var fileName = eid + ".key";
            string filePath;
            if (HttpContext.Current != null)
            {
                filePath = HttpContext.Current.Server.MapPath("App_Data") + "\\" + fileName;
            }
            else
            {
                filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data\\" + fileName);
            }
            return filePath;
        }

        /// <summary>
        /// Maps each phone to the first local user id found. Depending on the user option config,
        /// the match is on the plain FPHONE column or on FPHONE_SHA using SHA-256 hashes of the
        /// phones. In the hashed case the reader maps hashes back to plain phones, so keys are
        /// always plain numbers.
        /// </summary>
        private Dictionary<string, long> GetUserIdByPhone(Context ctx, List<string> UserPhoneList)
        {
            // The RIGHT JOIN returns one row per input value. Phones with no matching user come
            // back with a null FUSERID and are skipped. The first user found for a duplicate key
            // wins.
            var phonesTVP = StringUtils.GetSqlWithCardinality(UserPhoneList.Distinct().Count(), "@FPHONE", 2, true);
            // The join source is built from the distinct phone count and the parameter name; that
            // name must match the SqlParam added below.
            var sql = string.Format(@"select  A.FUSERID,B.FID as FPHONE  from T_SEC_USER A RIGHT JOIN {0} B ON A.FPHONE=B.FID", phonesTVP);
            var parameters = new List<SqlParam>();
            var phoneDict = new Dictionary<string, long>();
            var shaPhoneDict = new Dictionary<string, string>();

            // 加密存储，查询创建 Sha256，做对比查询
            UserOptionConfig userConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            if (userConfig.UserPhoneEncry)
            {
                // 转换密文
                List<string> phoneShaList = GetPhoneSHA(UserPhoneList.Distinct().ToList());
                // Keyed by hash so the reader can turn a hashed FID back into its plain phone.
                shaPhoneDict = UserPhoneList.Distinct().ToDictionary(p => p.GetSha256Hash());
                // The join source and the SQL are rebuilt for the hashed parameter name so that
                // the SQL text and the SqlParam agree.
                phonesTVP = StringUtils.GetSqlWithCardinality(UserPhoneList.Distinct().Count(), "@FPHONE_SHA", 2, true);
                sql = string.Format(@"select  A.FUSERID,B.FID as FPHONE  from T_SEC_USER A RIGHT JOIN {0} B ON A.FPHONE_SHA=B.FID", phonesTVP);
                parameters.Add(new SqlParam("@FPHONE_SHA", KDDbType.udt_varchartable, phoneShaList.ToArray()));
            }
            else
            {
                parameters.Add(new SqlParam("@FPHONE", KDDbType.udt_varchartable, UserPhoneList.Distinct().ToArray()));
            }
            #region 解密查询，逐条解密
            // The reader is given FPHONE as a field that may need decrypting per row.
            List<EncryptFieldInfo> encryptFields = new UserService().SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, sql, parameters, encryptFields))
            {
                while (reader.Read())
                {
                    long userId = -1;
                    string strUserId = DBReaderUtils.GetString(reader, "FUSERID");
                    // long.TryParse leaves userId at 0 when parsing fails, but only rows with a
                    // non-blank FUSERID reach the dictionary.
                    long.TryParse(strUserId, out userId);
                    string phone = DBReaderUtils.GetString(reader, "FPHONE");
                    string plainPhone;
                    // In hashed mode FID holds the hash and is turned back into the plain phone.
                    // In plain mode the lookup misses and the phone stays as read.
                    if (shaPhoneDict.TryGetValue(phone, out plainPhone))
                    {
                        phone = plainPhone;
                    }
                    if (!string.IsNullOrWhiteSpace(strUserId) && !phoneDict.ContainsKey(phone))
                    {
                        phoneDict.Add(phone, userId);
                    }

                }
            }
            #endregion
            return phoneDict;
        }

        public List<string> GetPhoneSHA(List<string> phones)
        {
            // Hashes each phone in order, keeping duplicates, so output index i belongs to input
            // index i.
            List<string> ShaPhones = new List<string>();
            foreach (string phone in phones)
            {
                string shaPhone = phone.GetSha256Hash();
                ShaPhones.Add(shaPhone);
            }
            return ShaPhones;
        }
        /// <summary>
        /// 通过电子邮件获取用户ID
        /// </summary>
        /// <param name="emails"></param>
        /// <returns></returns>
        private Dictionary<string, long> GetUserIdByEmail(Context ctx, List<string> emails)
        {
            // Same right-join shape as GetUserIdByPhone, on FEMAIL, with no hashed branch and no
            // decryption list. Each value maps to the first user found, and rows with a blank
            // FUSERID are skipped.
            var emailsTVP = StringUtils.GetSqlWithCardinality(emails.Distinct().Count(), "@FEMAIL", 2, true);
            var sql = string.Format(@"select  A.FUSERID,B.FID as FEMAIL  from T_SEC_USER A RIGHT JOIN {0} B ON A.FEMAIL=B.FID", emailsTVP);
            var emailDict = new Dictionary<string, long>();
            var parameters = new List<SqlParam>
            {
                new SqlParam("@FEMAIL", KDDbType.udt_varchartable, emails.ToArray())
            };
            using (var reader = DBUtils.ExecuteReader(ctx, sql, parameters))
            {
                while (reader.Read())
                {
                    long userId = -1;
                    string strUserId = DBReaderUtils.GetString(reader, "FUSERID");
                    long.TryParse(strUserId, out userId);


                    string email = DBReaderUtils.GetString(reader, "FEMAIL");
                    if (!string.IsNullOrWhiteSpace(strUserId) && !emailDict.ContainsKey(email))
                    {
                        emailDict.Add(email, userId);
                    }

                }
            }


            return emailDict;
        }

        private void SetSendMsgScheduleService(Context ctx, bool isSendMsg)
        {
            try
            {
                // Makes the message schedule follow the send flag. FSTATUS for one fixed schedule
                // type becomes '0' when sending ends up true and '1' otherwise. An
                // FSelSendLightAppMsg value of "1" forces sending on even when isSendMsg is false.
                // A missing or empty property leaves isSendMsg as passed. Errors are only logged,
                // so SaveYZJConfig still reports success.
                var dyObject = ServiceFactory.GetSystemParameterService(ctx).Load(
                    ctx, 0, 0, "BOS_XunTongConfig", 0, false);

                // The property check avoids reading a field the loaded type does not have; with no
                // parameter object selSend stays empty.
                var selSend = dyObject != null && dyObject.DynamicObjectType.Properties.Contains("FSelSendLightAppMsg") ? Convert.ToString(dyObject["FSelSendLightAppMsg"]) : string.Empty;
                if (!StringUtils.IsEmpty(selSend))
                {
                    isSendMsg = isSendMsg || selSend == "1";
                }
                var sql = "UPDATE T_BAS_SCHEDULEINFO SET FSTATUS=@FSTATUS  WHERE FSCHEDULETYPEID=@FSCHEDULETYPEID ; ";
                // For example, isSendMsg false with FSelSendLightAppMsg "1" writes '0'; isSendMsg
                // false with it empty writes '1'.
                var parms = new List<SqlParam> { new SqlParam("@FSTATUS", KDDbType.AnsiString, isSendMsg ? '0' : '1'), new SqlParam("@FSCHEDULETYPEID", KDDbType.String, "5960ab56a84b83") };
                DBUtils.Execute(ctx, sql, parms);
            }
            catch (Exception ex)
            {
                Logger.Error("BOS SetSendMsgScheduleService error:", ex.Message, ex);
            }
        }
        private void InsertInitializerHisitory(Context ctx, string eid, string productInstanceID)
        {
            // Inserts one history row with the next id from the table's sequence and the local
            // server time. There is no duplicate check, so every Initialize run that gets this far
            // adds a row.
            var sql = "insert T_BAS_YUNZHIJIAINITIALIZER(FID,FEID,FDATETIME,FPRODUCTINSTANCEID)values(@FID, @FEID,@FDATETIME,@FPRODUCTINSTANCEID)";
            var ids = ServiceFactory.GetDBService(ctx).GetSequenceInt32(ctx, "T_BAS_YUNZHIJIAINITIALIZER", 1);
            var parms = new List<SqlParam>();
            parms.Add(new SqlParam("@FID", KDDbType.Int32, ids[0]));
            parms.Add(new SqlParam("@FEID", KDDbType.AnsiString, eid));
            parms.Add(new SqlParam("@FDATETIME", KDDbType.DateTime, DateTime.Now));
            parms.Add(new SqlParam("@FPRODUCTINSTANCEID", KDDbType.AnsiString, productInstanceID));
            DBUtils.Execute(ctx, sql, parms);
        }

        /// <summary>
        /// 保存用户与open_id关系
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userInfo"></param>
        public void SaveUserMap(Context ctx, Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo userInfo)
        {
            // Replaces the map for one user inside a required transaction. Rows with the same open
            // id or the same user id are deleted first, so afterwards each appears in exactly one
            // row. A missing phone and the name are filled from T_SEC_USER. The hash is taken from
            // the plain phone before optional encryption, then the row is inserted and a LightApp
            // context bound. Complete comes last, so an exception rolls back both the delete and
            // the insert.
            using (var bizScope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                var phone = userInfo.Phone;
                #region 删除可能已存在的记录 并重新插入数据
                // 通过open_id删除图谱信息
                var sql = @"delete  from T_SEC_XTuserMap where FOPENID=@FOPENID;";
                // 通过userid删除图谱信息
                sql = sql + System.Environment.NewLine + @"delete  from T_SEC_XTuserMap where FUSERID=@FUSERID;";
                var sql_Insert = @"insert into T_SEC_XTuserMap(FID,FOPENID,FPHONE,FUSERID,FUSERNAME,FPHONE_SHA)values(@FID,@FOPENID,@FPHONE,@FUSERID,@FUSERNAME,@FPHONE_SHA);";
                // Both deletes run as one batch with the same two parameters.
                DBUtils.Execute(ctx, sql, new SqlParam[] {
                    new SqlParam("@FOPENID", KDDbType.AnsiString, userInfo.OpenId),
                    new SqlParam("@FUSERID", KDDbType.Int64, userInfo.UserId)
                });
                // 当前函数为根据open_id反查 userId  系统会对语言去nullString 此处特殊处理 避免后面很多电话 用户名没有赋值
                if (string.IsNullOrEmpty(userInfo.Phone))
                {
                    // Runs only when no phone came in. When the user row exists the name is always
                    // taken from FNAME; a blank stored phone leaves Phone as it was.
                    string selectSql = "select FPHONE,FNAME from T_SEC_USER where FUSERID=@FUSERID";
                    SqlParam[] selectParm = new SqlParam[] {
                        new SqlParam("@FUSERID", KDDbType.Int64, userInfo.UserId)
                    };
                    #region 解密查询，逐条解密
                    List<EncryptFieldInfo> encryptFields = new UserService().SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
                    using (IDataReader reader = DBExtendUtils.ExecuteReader(ctx, selectSql, selectParm, encryptFields))
                    {
                        if (reader.Read())
                        {
                            var phonetemp = DBReaderUtils.GetString(reader, "FPHONE");
                            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(phonetemp))
                            {
                                userInfo.Phone = phonetemp; phone = phonetemp;
                            }

                            userInfo.UserName = DBReaderUtils.GetString(reader, "FNAME");
                        }
                    }
                    #endregion
                }
                // Hashed from the plain phone before any encryption, so FPHONE_SHA matches the
                // hashes GetUserIdByPhone compares against.
                string ShaPhone = userInfo.Phone.GetSha256Hash();

                UserOptionConfig uUserOptionConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
                if (uUserOptionConfig.UserPhoneEncry)
                {
                    // Only the local copy is encrypted for FPHONE; userInfo.Phone stays plain for
                    // the caller and BindXTContext.
                    phone = ObjectUtils.GetString(new FieldEncryptionHelper(ctx).Encryption(phone, true));
                }
                // A new id from the T_SEC_XTUSERMAP sequence for each insert.
                int[] ids = ServiceFactory.GetDBService(ctx).GetSequenceInt32(ctx, "T_SEC_XTUSERMAP", 1);
                //执行新增
                DBUtils.Execute(ctx, sql_Insert, new SqlParam[] {
                    new SqlParam("@FID", KDDbType.Int32, ids[0]),
                    new SqlParam("@FOPENID",KDDbType.AnsiString,userInfo.OpenId),
                    new SqlParam("@FPHONE", KDDbType.AnsiString, phone),
                    new SqlParam("@FUSERID", KDDbType.Int64, userInfo.UserId),
                    new SqlParam("@FUSERNAME", KDDbType.AnsiString,userInfo.UserName),
                    new SqlParam("@FPHONE_SHA",KDDbType.AnsiString,ShaPhone)
                });
                #endregion

                // 初始化上下文
                BindXTContext(ctx, userInfo);

                // Commits the delete and insert together; leaving the using block without this
                // rolls both back.
                bizScope.Complete();
            }

        }
        /// <summary>
        /// 初始化LightApp上下文
        /// </summary>
        private void BindXTContext(Context ctx, Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo userInfo)
        {
            try
            {
                // Creates a context only when ctx has none, setting the open id and the cloud
                // contacts field. An existing LightApp context is left untouched even if it holds
                // another open id. Failures are logged at info level and do not abort SaveUserMap.
                if (ctx.LightApp == null)
                {
                    ctx.LightApp = new LightAppContext();
                    ctx.LightApp.openid = userInfo.OpenId;
                    var sps = ServiceFactory.GetService<ISystemParameterService>(ctx);
                    ctx.LightApp.CloudContacts = sps.GetCloudContactsBaseField(ctx, "");
                }
            }
            catch (Exception ex)
            {
                Logger.Info("BOS BindXTContext", ex.Message);
            }
        }
        /// <summary>
        /// 通过open_id获取系统用户
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="openId"></param>
        /// <returns></returns>
        public int GetK3CloudUser(Context ctx, string openId)
        {
            // Left join, so a map row whose user no longer exists gives a null FUSERID. That, a
            // non-positive id, or no row returns 0. If an open id appears in several rows only the
            // first is read.
            var sql = @"select U.FUSERID from t_sec_xtusermap  X left join t_sec_user U on X.FUSERID=U.FUSERID where X.FOPENID=@FOPENID";
            using (var reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FOPENID", KDDbType.AnsiString, openId)))
            {
                if (reader.Read())
                {
                    var value = DBReaderUtils.GetIntEx(reader, "FUSERID");
                    if (value.HasValue && value.Value > 0)
                    {
                        return value.Value;
                    }
                }
            }
            return 0;
        }


        public List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo> GetK3CloudUserByUserId(Context ctx, Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo userMapInfo)
        {
            // Looks up the map by user id first and, when nothing is found, by matching map and
            // user phones. It returns at most one entry, and an empty list means no map was found.
            // Null or empty input returns an empty list without a query.
            var userMapInfoS = new List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo>();
            Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo outUserMapInfo = null;
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(userMapInfo))
            {
                return userMapInfoS;
            }

            // FPHONE may be decrypted per row, so the returned Phone is readable even when stored
            // encrypted.
            List<EncryptFieldInfo> encryptFields = new UserService().SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            // 通过用户idEid查询用户
            var sql = @"select X.FPHONE,X.FOPENID,U.FNAME,X.FURL,X.FUserType from t_sec_xtusermap X left join t_sec_user U on X.FUSERID=U.FUSERID where U.FUSERID=@FUSERID";
            List<SqlParam> parms = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, userMapInfo.UserId) };
            using (var reader = DBExtendUtils.ExecuteReader(ctx, sql, parms, encryptFields))
            {
                if (reader.Read())
                {
                    outUserMapInfo = new Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo();
                    outUserMapInfo.UserId = userMapInfo.UserId;
                    outUserMapInfo.Phone = DBReaderUtils.GetString(reader, "FPHONE");
                    outUserMapInfo.OpenId = DBReaderUtils.GetString(reader, "FOPENID");
                    outUserMapInfo.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    outUserMapInfo.PhotoUrl = DBReaderUtils.GetString(reader, "FURL");
                    outUserMapInfo.UserType= DBReaderUtils.GetString(reader, "FUserType");
                    userMapInfoS.Add(outUserMapInfo);
                }
            }
            if (userMapInfoS != null && userMapInfoS.Count > 0)
            {
                return userMapInfoS;
            }
            //通过手机号码反查
            sql = @"select X.FPHONE,X.FOPENID,U.FNAME,X.FURL,X.FUserType from t_sec_xtusermap X left join t_sec_user U on X.FPHONE=U.FPHONE where U.FUSERID=@FUSERID and X.FPHONE!=' ' and X.FPHONE is not null";
            // The fallback skips map rows with a blank or null phone. The filter on U.FUSERID
            // keeps only rows where a user with that phone exists.
            parms.Clear();
            parms = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, userMapInfo.UserId) };
            using (var reader = DBExtendUtils.ExecuteReader(ctx, sql, parms, encryptFields))
            {
                if (reader.Read())
                {
                    outUserMapInfo = new Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo();
                    outUserMapInfo.UserId = userMapInfo.UserId;
                    outUserMapInfo.Phone = DBReaderUtils.GetString(reader, "FPHONE");
                    outUserMapInfo.OpenId = DBReaderUtils.GetString(reader, "FOPENID");
                    outUserMapInfo.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    outUserMapInfo.PhotoUrl = DBReaderUtils.GetString(reader, "FURL");
                    outUserMapInfo.UserType = DBReaderUtils.GetString(reader, "FUserType");
                    userMapInfoS.Add(outUserMapInfo);
                }
            }
            return userMapInfoS;
        }
        /// <summary>
        ///调用此方法反查用户根据openId和userEid
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userMapInfo"></param>
        /// <returns></returns>
        public List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo> GetK3CloudUserByUserIdAndOpenId(Context ctx, Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo userMapInfo)
        {
            // Runs only the user-id query of GetK3CloudUserByUserId; userMapInfo.OpenId is not
            // used. It returns one entry or an empty list.
            var userMapInfoS = new List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo>();
            Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo outUserMapInfo = null;
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(userMapInfo))
            {
                return userMapInfoS;
            }
            List<EncryptFieldInfo> encryptFields = new UserService().SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            // 通过用户idEid查询用户
            var sql = @"select X.FPHONE,X.FOPENID,U.FNAME,X.FURL,X.FUserType from t_sec_xtusermap X left join t_sec_user U on X.FUSERID=U.FUSERID where U.FUSERID=@FUSERID";
            List<SqlParam> parms = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, userMapInfo.UserId) };
            using (var reader = DBExtendUtils.ExecuteReader(ctx, sql, parms, encryptFields))
            {
                if (reader.Read())
                {
                    outUserMapInfo = new Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo();
                    outUserMapInfo.UserId = userMapInfo.UserId;
                    outUserMapInfo.Phone = DBReaderUtils.GetString(reader, "FPHONE");
                    outUserMapInfo.OpenId = DBReaderUtils.GetString(reader, "FOPENID");
                    outUserMapInfo.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    outUserMapInfo.PhotoUrl = DBReaderUtils.GetString(reader, "FURL");
                    outUserMapInfo.UserType = DBReaderUtils.GetString(reader, "FUserType");
                    userMapInfoS.Add(outUserMapInfo);
                }
            }

            return userMapInfoS;
        }

        /// <summary>
        /// 线上申请授权码
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public ResultInfo<AuthCodeResult> GetAuthCode(Context ctx, string userName, string password, string target_id = "")
        {
            // Authenticates with the account name and password, then asks the helper for an auth
            // code with the returned access token and target id. A failed login returns its
            // message with an empty AuthCodeResult.
            var authCodeResult = new AuthCodeResult();
            var result = new ResultInfo<AuthCodeResult>(string.Empty, authCodeResult, false);
            // 登录验证
            var authResult = ServiceFactory.GetYunZhiJiaService(ctx).Authentication(ctx, userName, password);
            if (!authResult.Successful)
            {
                result.Message = authResult.Message;
                return result;
            }
            var access_token = authResult.Result.data.access_token;
            return YunZhiJiaHelper.GetAuthCode(ctx, access_token, target_id);
        }

        /// <summary>
        /// 线上申请授权码
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="access_token"></param>
        /// <returns></returns>
        [Obsolete("GetAuthCode is Obsolete,Use GetAuthCode(Context ctx, AuthCodeRequest msg)")]
        public ResultInfo<AuthCodeResult> GetAuthCode(Context ctx, string access_token, string target_id = "")
        {
            // Wraps the token into an AuthCodeRequest with an empty refer url and forwards it to
            // the request-based overload.
            var msg = new AuthCodeRequest(access_token, string.Empty);
            msg.target_id = target_id;
            var result = GetAuthCode(ctx, msg);
            return result;
        }

        /// <summary>
        /// 线上申请授权码
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public ResultInfo<AuthCodeResult> GetAuthCode(Context ctx, AuthCodeRequest msg)
        {
            // Core auth code request; every other GetAuthCode overload here ends in this helper
            // call, or calls the helper directly.
            return YunZhiJiaHelper.GetAuthCode(ctx, msg);
        }

        /// <summary>
        /// 线上申请授权码
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="prod_inst_code"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        [Obsolete("GetAuthCodeByUid is Obsolete,Use GetAuthCodeByUid(Context ctx, AuthCodeMsg msg)")]
        public ResultInfo<AuthCodeResult> GetAuthCodeByUid(Context ctx, string prod_inst_code, string uid, string target_id = "")
        {
            // Wraps the instance code and uid into an AuthCodeMsg with an empty refer url and
            // forwards it.
            var msg = new AuthCodeMsg(prod_inst_code, uid, string.Empty);
            msg.target_id = target_id;
            var result = GetAuthCodeByUid(ctx, msg);
            return result;
        }

        /// <summary>
        /// 线上申请授权码
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public ResultInfo<AuthCodeResult> GetAuthCodeByUid(Context ctx, AuthCodeMsg msg)
        {
            // Exchanges the product instance code and uid for a user access token, then requests
            // the code with the message's refer url and target id. A failed token exchange returns
            // its message, and any exception becomes a failed result.
            var result = new ResultInfo<AuthCodeResult>();
            try
            {
                // 通过云空间服务获取当前用户的User Access Token
                var userAT = KDProductAccessToken.GetAccesstoken(msg.prod_inst_code, msg.uid);
                if (!userAT.Successful)
                {
                    result.Successful = false;
                    result.Message = userAT.Message;
                    return result;
                }
                var access_token = userAT.Result.access_token;

                // 调用授权码核心方法
                var authMsg = new AuthCodeRequest(access_token, msg.refer_url);
                authMsg.target_id = msg.target_id;
                result = GetAuthCode(ctx, authMsg);
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;
            }

            return result;
        }


        /// <summary>
        /// 验证授权码
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="client_id"></param>
        /// <param name="client_secret"></param>
        /// <param name="auth_code"></param>
        /// <returns></returns>
        public ResultInfo<AuthCodeValidationResult> ValidationAuthCode(Context ctx, string client_id, string client_secret, string auth_code)
        {
            return YunZhiJiaHelper.ValidationAuthCode(ctx, client_id, client_secret, auth_code);
        }

        /// <summary>
        /// 获取云平台的组织机构
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="access_token"></param>
        /// <returns></returns>
        public ResultInfo<CloudPassGetOrgsResult> GetKDCloudOrgs(Context ctx, string access_token)
        {
            return YunZhiJiaHelper.GetKDCloudOrgs(ctx, access_token);
        }

        /// <summary>
        /// 设置移动数据中心启用
        /// </summary>
        /// <param name="dbid">账套编号</param>
        /// <param name="tenantId">租户ID(公有云必填)</param>
        /// <returns></returns>
        public bool SetMobileDataCenter(Context ctx, string dbid, string tenantId = "")
        {
            // A new proxy is created for each call, pointed at the configured ManagementSiteUrl;
            // the boolean it returns is passed straight back.
            ManagementCenterServiceProxy proxy = new ManagementCenterServiceProxy();
            proxy.HostURL = KDConfiguration.Current.ManagementSiteUrl;

            //支持启用MDC业务  传入租户ID和账套DBId
            return proxy.SaveMDCStart(dbid, tenantId);
        }

        /// <summary>
        /// 获取ERP中token
        /// </summary>
        /// <param name="conninfo"></param>
        /// <returns></returns>
        public ReportResult<Token> GetToken(Context ctx, YunZhiJiaReportConnInfo conninfo)
        {
            // Checks AppId, AppSecret and AuthCode in that order and reports the first empty one.
            // Only when all are present is the report service called with ctx.DBId, and its result
            // is returned as it is.
            ReportResult<Token> result = new ReportResult<Token> { success = false };
            if (ObjectUtils.IsNullOrEmpty(conninfo.AppId))
            {
                result.error = "AppId is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(conninfo.AppSecret))
            {
                result.error = "AppSecret is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(conninfo.AuthCode))
            {
                result.error = "AuthCode is empty";
                return result;
            }
            result = YunZhiJiaReport.GetToken(ctx.DBId, conninfo);


            return result;

        }

        /// <summary>
        /// 保存上报数据
        /// </summary>
        /// <param name="erpinfo"></param>
        /// <param name="token"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public ReportResult<string> SaveERPEnvironmentInfo(Context ctx, ERPEnvironmentInfo erpinfo, string token, string key = "")
        {
            // Checks eid, productName, productVersion and softwareCode in that order; the first
            // empty one is named in error and nothing is sent.
            ReportResult<string> result = new ReportResult<string> { success = false };
            if (ObjectUtils.IsNullOrEmpty(erpinfo.eid))
            {
                result.error = "eid is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(erpinfo.productName))
            {
                result.error = "productName is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(erpinfo.productVersion))
            {
                result.error = "productVersion is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(erpinfo.softwareCode))
            {
                result.error = "softwareCode is empty";
                return result;
            }
            result = YunZhiJiaReport.SaveERPEnvironmentInfo(erpinfo, token, key);


            return result;
        }

        public ReportResult<string> SaveAcctInfo(Context ctx, ERPAcctInfoEntity acctinfo, string token, string key = "")
        {
            // Eight required fields are checked in the order shown, and the first empty one is
            // named. A successful report is also stored in user parameters with org -1: the
            // serialized account info as "ReportERPAcctInfo" and the returned data as
            // "ReportServerRecordInfo".
            ReportResult<string> result = new ReportResult<string> { success = false };
            if (ObjectUtils.IsNullOrEmpty(acctinfo.acctName))
            {
                result.error = "acctName is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(acctinfo.acctNumber))
            {
                result.error = "acctNumber is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(acctinfo.dbServer))
            {
                result.error = "dbServer is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(acctinfo.dbType))
            {
                result.error = "dbType is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(acctinfo.dbVersion))
            {
                result.error = "dbVersion is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(acctinfo.eid))
            {
                result.error = "eid is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(acctinfo.erpInfoId))
            {
                result.error = "erpInfoId is empty";
                return result;
            }
            else if (ObjectUtils.IsNullOrEmpty(acctinfo.id))
            {
                result.error = "id is empty";
                return result;
            }
            result = YunZhiJiaReport.SaveAcctInfo(acctinfo, token, key);
            if (result.success)
            {
                var str = KDObjectConverter.SerializeObject(acctinfo);
                new UserParameterService().Save(ctx, "ReportERPAcctInfo", -1, str, "UserParameter", true);
                new UserParameterService().Save(ctx, "ReportServerRecordInfo", -1, result.data, "UserParameter", true);
            }
            return result;

        }

        public ReportResult<string> UpLoadBusinessData(Context ctx)
        {
            // The initial result is replaced by whatever the report upload returns.
            ReportResult<string> result = new ReportResult<string> { success = false };
            result = YunZhiJiaReport.UpLoadBusinessData(ctx);
            return result;
        }

        /// <summary>
        /// 公共版智云服务器域名( 调用托管中心的地址获取节点 返回json)
        /// </summary>
        /// <param name="tid"></param>
        /// <returns></returns>
        private CloudUrlResult GetPublicProductCloudUrl(Context ctx, string tid)
        {
            // Asks the gateway at IK3CloudGateWays for the product's domains. The hashcode is a
            // 32-character MD5 of the tenant id followed by a fixed key. Any failure, including a
            // bad response body, sets Success false with the message and is logged. Initialize
            // uses the first domain only when Success is set and at least one domain is present.
            CloudUrlResult reportResult = new CloudUrlResult();
            try
            {
                var myKey = "<GATEWAY_HASH_KEY>";
                var queryString = string.Format("{0}{1}", tid, myKey);
                var hashcode = Extentions.Get32MD5String(queryString);
                var interfaceUrl = string.Format("{0}/api/TenantApi/GetProductInfoByTid?tid={1}&hashcode={2}", KDConfiguration.Current.IK3CloudGateWays, tid, hashcode);
                var content = RequestUtility.HttpGet(interfaceUrl, 5000);
                reportResult = KDObjectConverter.DeserializeObject<CloudUrlResult>(content);
            }
            catch (Exception ex)
            {
                reportResult.Success = false;
                reportResult.Message = ex.Message;
                Logger.Error("BOS GetPublicProductCloudUrl", ex.Message, ex);
            }
            return reportResult;
        }
        /// <summary>
        /// 是否发送消息
        /// 逻辑：1.第一次初始化发送消息本账套发送 2.修改账套发送消息只有管理中心能发
        /// </summary>
        /// <param name="dbid"></param>
        /// <param name="isSendMsg"></param>
        /// <returns></returns>
        public bool IsSendMsg(string ctxDBID, string dbid, bool isSendMsg)
        {
            // 管理中心未配置账套Id 会出现为空情况
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dbid)
                && !dbid.Equals(ctxDBID))
            {
                // For example, saved dbid "B" on database "A" returns false whatever isSendMsg is;
                // saved "A" or a blank dbid returns isSendMsg unchanged.
                return false;
            }
            return isSendMsg;
        }
        /// <summary>
        /// 托管中心返回的url节点可能不带http://或https://头，需要补齐
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string UpdatePubblicHostUrl(string url)
        {
            string outputUrl = url;
            // 后缀补齐/可能之前配置的没斜线
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(outputUrl))
            {
                return outputUrl;
            }
            if (!url.Contains("https:/") && !url.Contains("http:/"))
            {
                outputUrl = string.Format("{0}{1}", "https://", url);
            }
            if (!url.Contains("/k3cloud"))
            {
                outputUrl = string.Format("{0}/{1}/", outputUrl.TrimEnd('/'), "k3cloud");
            }

            return outputUrl;
        }
        /// <summary>
        /// 根据用户Id获取用户信息
        /// </summary>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo> GetUsers(Context ctx, long[] userIds)
        {
            // Returns local users among the given ids together with their open id. Ids at or below
            // 16394 and users whose FUSERTYPE is not '1' are left out even when requested. Because
            // of the left join, a user with several map rows appears once per row, and a user with
            // none has an empty OpenId.
            var userIdTVP = StringUtils.GetSqlWithCardinality(userIds.Distinct().Count(), "@FUSERID", 1, false);
            var sql = string.Format(
                @" select usr.FUSERID, usr.FNAME,  usr.FPHONE, usr.FEMAIL,usr.FPRIMARYGROUP,usr.FFORBIDSTATUS,usrXT.FOPENID from T_SEC_USER usr 
                                   left join T_SEC_XTUSERMAP usrXT on usr.FUSERID=usrXT.FUSERID  where usr.fuserid>16394 and usr.FUSERTYPE='1'
            and EXISTS ({0} WHERE b.FID=usr.FUSERID) ", userIdTVP);
            // The SQL is built before the empty check, but an empty id array returns an empty list
            // without touching the database.
            var userList = new List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo>();

            // 无Id则直接返回空集合
            if (userIds.Count() == 0)
            {
                return userList;
            }
            #region 解密查询，逐条解密
            List<EncryptFieldInfo> encryptFields = new UserService().SetIsNeedEncry(ctx, new List<string> { "FPHONE" });
            List<SqlParam> parms = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.udt_inttable, userIds.Distinct().ToArray()) };
            using (var reader = DBExtendUtils.ExecuteReader(ctx, sql, parms, encryptFields))
            {
                while (reader.Read())
                {
                    long userId = -1;
                    string strUserId = DBReaderUtils.GetString(reader, "FUSERID");
                    long.TryParse(strUserId, out userId);
                    var UserMapInfo = new Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo();
                    UserMapInfo.UserId = userId;
                    UserMapInfo.email = DBReaderUtils.GetString(reader, "FEMAIL");
                    UserMapInfo.UserName = DBReaderUtils.GetString(reader, "FNAME");
                    UserMapInfo.Phone = DBReaderUtils.GetString(reader, "FPHONE");
                    UserMapInfo.OpenId = DBReaderUtils.GetString(reader, "FOPENID");
                    var userStatus = DBReaderUtils.GetString(reader, "FFORBIDSTATUS");
                    // FFORBIDSTATUS "A" gives status "1"; any other value, including empty, gives
                    // "2".
                    if (userStatus != "A")
                    {
                        UserMapInfo.status = "2";
                    }
                    else
                    {
                        UserMapInfo.status = "1";
                    }
                    userList.Add(UserMapInfo);
                }
            }
            #endregion
            return userList;
        }
        /// <summary>
        /// 获取云之家SSOToken
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public NormalResult<SSOToken> GetSSOToken(Context ctx)
        {
            // Gets a system access token from the team credentials, then an SSO token for the
            // context's eid and open id using the SSOInfo key. GetYunZhiJiaInfo always returns an
            // info with teamInfo set, even with no stored config, so an unconfigured team gets
            // past this check and the helper's result decides.
            NormalResult<SSOToken> tokenResult = new NormalResult<SSOToken>();
            var info = GetYunZhiJiaInfo(ctx);
            if (info == null || info.teamInfo == null)
            {
                tokenResult.success = false;
                tokenResult.error = "Please Set YunZhiJia config First !";
                return tokenResult;
            }
            var result = YunZhiJiaHelper.GetSysAccessToken(ctx, info.teamInfo);
            if (!result.success)
            {
                tokenResult.success = false;
                tokenResult.error = result.error;
                return tokenResult;
            }

            // ctx.LightApp must already be bound, for example by BindXTContext during SaveUserMap,
            // since its eid and open id are read here.
            tokenResult = YunZhiJiaHelper.GetSSOToken(ctx, result.data.accessToken, ctx.LightApp.eid, ctx.LightApp.openid, info.KeyInfo.SSOInfo);
            return tokenResult;

        }

        /// <summary>
        /// 获取取码二维码链接
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public NormalResult<YZJCodeInfo> GetACQCode(Context ctx)
        {
            // Uses the first non-blank key in the order ReadOnly, ReadAndWrite, SSOInfo to request
            // the code for the stored EID and the context's open id. For example, with ReadOnly
            // blank and ReadAndWrite set, ReadAndWrite is used. With all three blank, it fails
            // with a key message.
            NormalResult<YZJCodeInfo> acqResult = new NormalResult<YZJCodeInfo>();
            var info = GetYunZhiJiaInfo(ctx);
            if (info == null || info.teamInfo == null)
            {
                acqResult.success = false;
                acqResult.error = "Please Set YunZhiJia config First !";
                return acqResult;
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.KeyInfo.ReadOnly))
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.KeyInfo.ReadAndWrite))
                {
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.KeyInfo.SSOInfo))
                    {
                        acqResult.success = false;
                        acqResult.error = "Please Set YunZhiJia Key First !";
                    }
                    else
                    {
                        acqResult = YunZhiJiaHelper.GetACQCode(info.EID, ctx.LightApp.openid, info.KeyInfo.SSOInfo);
                    }
                }
                else
                {
                    acqResult = YunZhiJiaHelper.GetACQCode(info.EID, ctx.LightApp.openid, info.KeyInfo.ReadAndWrite);
                }
            }
            else
            {
                acqResult = YunZhiJiaHelper.GetACQCode(info.EID, ctx.LightApp.openid, info.KeyInfo.ReadOnly);
            }
            return acqResult;

        }
        /// <summary>
        /// 获取云之家版本
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public YZJVersion GetVersion(Context ctx)
        {
            // Only private deployments report their stored version. A public deployment or missing
            // info returns default(YZJVersion), the enum's zero value.
            YunZhiJiaInfo yInfo = GetYunZhiJiaInfo(ctx);
            if (ObjectUtils.IsNullOrEmpty(yInfo) || !yInfo.IsPrivate)
            {
                return default(YZJVersion);
            }
            return yInfo.YZJVersion;
        }

        /// <summary>
        /// 是否启动统一待办处理
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public Boolean IsStartUnifiedProcess(Context ctx)
        {
            // Reads the flag straight from the parameter without building a full YunZhiJiaInfo. A
            // missing parameter object or a missing StartYZJUnifiedProc property gives false.
            var isStarted = false;
            var info = ServiceFactory.GetSystemParameterService(ctx).Load(
                ctx, 0, 0, "BOS_XunTongConfig", 0, false);

            if (info == null)
            {
                return isStarted;
            }
            if (!info.Contains("StartYZJUnifiedProc"))
            {
                return isStarted;
            }
            isStarted = ObjectUtils.Object2Bool(info["StartYZJUnifiedProc"]); ;
            return isStarted;
        }
        /// <summary>
        /// 初始化企业进度列表
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public void InitBillConfigMsgList(Context ctx)
        {
            // Selects progress bill configs whose FSYNSTATUS is 0, with their names for locale id
            // 2052 and their field entries, one row per field. The rows are handed to
            // InitBillConfigMsgTask on a worker, so the caller returns without waiting for the
            // remote calls. Nothing is queued when no rows come back.
            string sql = @"SELECT TMY.FID,TMY.FSOURCEBILL,TMYL.FNAME,TMYE.FSEQ,TMYE.FFIELDNAME,TMYE.FFIELDTYPENAME FROM T_MOB_YZJUNITPROBILLCONFIG TMY 
                               LEFT JOIN T_MOB_YZJUNITPROBILLCONFIG_L TMYL ON TMY.FID = TMYL.FID 
                               LEFT JOIN T_MOB_YZJUNITPROFIELDENTRY TMYE ON TMY.FID = TMYE.FID  
                               WHERE TMY.FSYNSTATUS = @FSYNSTATUS  AND TMYL.FLOCALEID = 2052 ";

            List<SqlParam> parms = new List<SqlParam> { new SqlParam("@FSYNSTATUS", KDDbType.AnsiString, 0) };
            // Rows come back as dynamic objects keyed by the column aliases, which
            // InitBillConfigMsgTask reads by name.
            var dyCollection = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, parms.ToArray());
            if (dyCollection == null || dyCollection.Count <= 0)
            {
                return;
            }
            MainWorker.QuequeTask(ctx, () =>
            {
                InitBillConfigMsgTask(ctx, dyCollection);
            }, null);
        }
        /// <summary>
        /// 企业进度新增同步任务   
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="dyCollection"></param>
        private void InitBillConfigMsgTask(Context ctx, DynamicObjectCollection dyCollection)
        {
            // Groups rows by FID and orders each group by FSEQ, so fields reach InitBillConfigMsg
            // in entry order. The bill id and name come from the first row of each group. A
            // successful init marks that config synced with FSYNSTATUS '1' and the current time. A
            // failure leaves it at 0, so the next InitBillConfigMsgList run sends it again.
            List<IGrouping<int, DynamicObject>> dynamicObjectListGroup = dyCollection.GroupBy(p => Convert.ToInt32(p["FID"])).ToList();
            foreach (IGrouping<int, DynamicObject> dynamicObjectItemGroup in dynamicObjectListGroup)
            {
                List<DynamicObject> dynamicObjectList = dynamicObjectItemGroup.OrderBy(p => Convert.ToInt32(p["FSEQ"])).ToList();
                YunZhiJiaUnitProBillInfo yunZhiJiaUnitProBillInfo = new YunZhiJiaUnitProBillInfo();
                yunZhiJiaUnitProBillInfo.BillFormId = Convert.ToString(dynamicObjectList.FirstOrDefault()["FSOURCEBILL"]);
                yunZhiJiaUnitProBillInfo.BillName = Convert.ToString(dynamicObjectList.FirstOrDefault()["FNAME"]);
                List<YunZhiJiaUnitProFieldEntityInfo> yunZhiJiaUnitProFieldEntityInfos = new List<YunZhiJiaUnitProFieldEntityInfo>();
                foreach (DynamicObject dynamicObjectItem in dynamicObjectList)
                {
                    YunZhiJiaUnitProFieldEntityInfo yunZhiJiaUnitProFieldEntityInfo = new YunZhiJiaUnitProFieldEntityInfo();
                    yunZhiJiaUnitProFieldEntityInfo.FieldName = Convert.ToString(dynamicObjectItem["FFIELDNAME"]);
                    yunZhiJiaUnitProFieldEntityInfo.FieldType = Convert.ToString(dynamicObjectItem["FFIELDTYPENAME"]);
                    yunZhiJiaUnitProFieldEntityInfos.Add(yunZhiJiaUnitProFieldEntityInfo);
                }
                yunZhiJiaUnitProBillInfo.FieldEntityInfos = yunZhiJiaUnitProFieldEntityInfos;
                // Each bill is sent on its own; a failure only skips that bill's status update and
                // the loop goes on to the next.
                ResultInfo resultInfo = InitBillConfigMsg(ctx, yunZhiJiaUnitProBillInfo);
                if (resultInfo.Successful)
                {
                    //修改企业进度类型同步状态
                    const string spSql = @"UPDATE T_MOB_YZJUNITPROBILLCONFIG SET FSYNSTATUS = @FSYNSTATUS, FSYNDATE = @FSYNDATE  WHERE FID = @FID";
                    List<SqlParam> spParms = new List<SqlParam> { new SqlParam("@FSYNSTATUS", KDDbType.AnsiString, '1'),new SqlParam("@FSYNDATE", KDDbType.DateTime, DateTime.Now),new SqlParam("@FID", KDDbType.Int32, Convert.ToInt32(dynamicObjectList.FirstOrDefault()["FID"])) };
                    DBUtils.Execute(ctx, spSql, spParms);
                }
            }
        }
        /// <summary>
        /// 初始化企业进度
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public ResultInfo InitBillConfigMsg(Context ctx, YunZhiJiaUnitProBillInfo unitProBillInfo)
        {
            // Registers one bill as a progress type with the unified process service. The web URL
            // carries a Base64 JSON start argument, made of dbid, locale id, origin and entry
            // role, form id and form type and encoded with GetUDArgsEncode. It points at
            // html5/index.aspx under FCloudServiceHost, is rewritten by GetTransferUrl and gets an
            // open-type parameter. A service error or exception sets Successful false with the
            // message.
            ResultInfo result = new ResultInfo(string.Empty, true);
            try
            {
                List<InitField> initFieldList = new List<InitField>();
                if (unitProBillInfo.FieldEntityInfos != null && unitProBillInfo.FieldEntityInfos.Count > 0)
                {
                    foreach (YunZhiJiaUnitProFieldEntityInfo fieldEntityInfo in unitProBillInfo.FieldEntityInfos)
                    {
                        // FieldType is converted with Convert.ToInt32. Non-numeric text throws,
                        // and the catch below turns that into a failed result for the whole bill.
                        initFieldList.Add(new InitField { Title = fieldEntityInfo.FieldName, Type = GetFieldTypeAfferentYZJ(Convert.ToInt32(fieldEntityInfo.FieldType)) });
                    }
                }
                JSONObject jsonObject = new JSONObject();
                jsonObject["dbid"] = ctx.DBId.ToString();
                jsonObject["lcid"] = ctx.LogLocale.LCID.ToString();
                jsonObject["origintype"] = "XT";
                jsonObject["entryrole"] = "XT";
                jsonObject["formid"] = unitProBillInfo.BillFormId;
                jsonObject["formtype"] = "bill";
                string urlJson = KDObjectConverter.SerializeObject(jsonObject);

                Encoding unicode = Kingdee.BOS.Authentication.StartAppParameterUtils.GetUDArgsEncode();
                // The JSON start argument is encoded with the UD encoding and then Base64, and
                // goes into the ud query parameter below.
                string enttyid64Url = unicode.GetBytes(urlJson).ToBase64();
                var info = ServiceFactory.GetSystemParameterService(ctx).Load(ctx,
                    0, 0,
                    "BOS_XunTongConfig", 0, false);

                var cloudServiceHost = ObjectUtils.GetString(info["FCloudServiceHost"]);
                var isPrivate = false;
                var notRebuildFlag = false;
                // FIsPrivate counts only if bool.TryParse understands its text; otherwise
                // isPrivate stays false.
                var isPrivateTemp = ObjectUtils.IsNullOrEmpty(info) ? null : info["FIsPrivate"];
                if (isPrivateTemp != null)
                {
                    bool.TryParse(isPrivateTemp.ToString(), out isPrivate);
                }
                // FNotRebuildTransferUrl is read only when the loaded type has that property;
                // without it notRebuildFlag stays false.
                if (info.DynamicObjectType.Properties.ContainsKey("FNotRebuildTransferUrl"))
                {
                    bool.TryParse(info["FNotRebuildTransferUrl"].ToString(), out notRebuildFlag);
                }
                // For a host H the start page is "H/html5/index.aspx?udencoding=utf-8&ud="
                // followed by the Base64 argument. GetTransferUrl may then replace webUrl through
                // its ref parameter.
                var webUrl = string.Format("{0}/html5/index.aspx?udencoding=utf-8&ud={1}", cloudServiceHost, enttyid64Url);
                // 获取云端公共移动跳板页
                XunTongMsgHelper.GetTransferUrl(ctx, cloudServiceHost, "10681", isPrivate, notRebuildFlag, ref webUrl, true);
                // The bill form id doubles as the type id, and both the app name and the message
                // source are the fixed "业务审批" label.
                InitData initData = new InitData
                {
                    TypeId = unitProBillInfo.BillFormId,
                    TypeName = unitProBillInfo.BillName,
                    AppName = "业务审批",
                    MsgSource = "业务审批",
                    Field = initFieldList,
                    WebUrl = XunTongMsgHelper.GetUrlToAddOpentypeParams(webUrl, "111")
                };
                // The generic argument is object because the returned data is not used here; only
                // Success and Error are read.
                UnifiedProcessResult<object> unifiedResult = ServiceFactory.GetIYZJUnifiedProcessService(ctx).InitModelData<object>(ctx, initData);
                if (!unifiedResult.Success)
                {
                    result.Successful = false;
                    result.Message = unifiedResult.Error;
                    Logger.Info("InitBillConfigMsg failed:", unifiedResult.Error);
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;
                Logger.Error("InitBillConfigMsg error:", ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// Code 2 maps to object_tip, 3 to money, and every other code to normal. Convert.ToString
        /// on the enum gives the member name, which is the text sent as the field type.
        /// </summary>
        private string GetFieldTypeAfferentYZJ(int billFilterFieldTypeName)
        {
            string fieldType;
            switch (billFilterFieldTypeName)
            {
                case 2:
                    fieldType = Convert.ToString(InitFileTypeEnum.object_tip);
                    break;
                case 3:
                    fieldType = Convert.ToString(InitFileTypeEnum.money);
                    break;
                default:
                    fieldType = Convert.ToString(InitFileTypeEnum.normal);
                    break;
            }
            return fieldType;
        }
        #endregion
    }
}
