/*
 * Sends text messages through one of two channels and writes the outcome to the database. The
 * first is a cloud channel. It resolves product identifiers, checks the purchased quota with a
 * management-center service, posts through CloudMidServerSMSHelper, and then adds the charged fee
 * to the tenant's used count. The second is an HTTP gateway, reached with the URL, user name and
 * password from the interface config; its key=value reply is parsed into a dictionary. The
 * config's vendor group chooses the channel, delivered messages go to T_BAS_SMSSENDINFO and
 * failures to T_BAS_SMSSENDLOG. Sign and template calls, an in-app message writer and a user phone
 * lookup use the same config loaders.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.CloudPlatform;
using Kingdee.BOS.BusinessEntity.CloudPlatform.SMS;
using Kingdee.BOS.BusinessEntity.Mobile;
using Kingdee.BOS.BusinessEntity.SMSConfig;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.CloudPlat;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Msg;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDHttpUtility;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 短信服务类
    /// </summary>
    public class SMSService : ISMSService
    {
        /// <summary>
        /// 短信分隔符
        /// </summary>
        private const char SEMICOLON_CHAR = ';';

        /// <summary>
        /// 每批次发送短信数量 200
        /// </summary>
        private const int BATCH_SEND_SMS_CNT = 200;

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="smsInfo"></param>
        /// <returns></returns>
        public ResultInfo<CloudApiInfo> SendMessage(Context ctx, CloudSMSInfo smsInfo)
        {
            // Entry point for a CloudSMSInfo send. The two early exits and a failed vendor-1 send
            // write an error row through PackagingErrorMsgAndSave. An exception is only logged and
            // comes back as SendSMSFailed, with nothing written to the send tables.
            var result = new ResultInfo<CloudApiInfo>(string.Empty, null) { Successful = false };

            // Built from the request before the recipients are split below, so the early exits
            // save the recipients exactly as the caller passed them; the vendor-1 send later puts
            // the split list on this record.
            var smsResult = PackagingSMSResult(smsInfo);
            try
            {
                // The data center's interface config is used first and the management center's
                // copy second (see GetSMSInterfaceConfig); null means neither exists.
                var configInfo = GetSMSInterfaceConfig(ctx);
                if (configInfo == null)
                {
                    result.ErrorCode = (int)ErrorCode.NoSMSSignConfig;
                    result.Successful = false;
                    result.Message = ResManager.LoadKDString("短信配置未启用", "002002030008143", SubSystemType.BOS);
                    PackagingErrorMsgAndSave(ctx, smsResult, result);
                    return result;
                }
                var url = (string)configInfo["URL"];
                var userName = (string)configInfo["UserName"];
                var password = (string)configInfo["Password"];
                var hasStarted = Convert.ToBoolean(configInfo["HasStarted"]);
                // A blank FVendorGroup parses as 3. That matches neither branch below, so the
                // method returns the initial unsuccessful result with an empty message and saves
                // nothing. Non-numeric text makes int.Parse throw, which the catch reports as
                // SendSMSFailed.
                var facilitator = int.Parse(configInfo["FVendorGroup"].IsNullOrEmptyOrWhiteSpace() ? "3" : configInfo["FVendorGroup"].ToString());
                if (!hasStarted)
                {
                    result.ErrorCode = (int)ErrorCode.NoSMSSignConfig;
                    result.Successful = false;
                    result.Message = ResManager.LoadKDString("短信配置未启用,请启用短信配置。", "002002000005371", SubSystemType.BOS);
                    PackagingErrorMsgAndSave(ctx, smsResult, result);
                    return result;
                }
                // 将手机号码组中的多个手机号（;）分割出来并记录短信接收人名称
                PhonesSplitBySemicolon(smsInfo);

                // 0云短信1维纳多
                if (facilitator == 0)
                {
                    //SMS020-短信消耗超提醒
                    Kingdee.BOS.App.Core.BaseService.SMSInnerServiceHelper.SendCntRemindMsg(ctx, CalCurSendSmsCnt(ctx, smsInfo));

                    // Vendor 0: after the usage reminder, the recipients are sent in batches of
                    // BATCH_SEND_SMS_CNT. Each batch saves its own success or error rows, so this
                    // branch saves nothing itself. The reminder count is taken after the split, so
                    // every number separated by ';' counts on its own.
                    result = BatchProcessingSmsSend(ctx, smsInfo, BATCH_SEND_SMS_CNT);
                }
                else if (facilitator == 1)
                {
                    // Vendor 1 sends all recipients in one gateway request with no quota check.
                    // Unlike the vendor-0 branch, the rows are saved here from the record the send
                    // filled in.
                    result = InnerSendSMSbyWEINADUO(ctx, smsInfo, configInfo, smsResult);
                    if (result.Successful)
                    {
                        SaveSendSMSResult(ctx, smsResult);
                    }
                    else
                    {
                        PackagingErrorMsgAndSave(ctx, smsResult, result);
                    }
                }
            }
            catch (Exception err)
            {
                // Errors from config loading, vendor parsing or either send end here; the caller
                // gets SendSMSFailed with the exception text.
                Logger.Error("SMSService.SendMessage", err.Message, err);
                result.Successful = false;
                result.ErrorCode = (int)ErrorCode.SendSMSFailed;
                result.Message = string.Format(ResManager.LoadKDString("发送云短信失败，失败原因：{0}", "002002000005608", SubSystemType.BOS), err.Message);
            }
            return result;
        }

        #region 批量发送短信
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="smsInfo"></param>
        /// <param name="batchCnt"></param>
        private ResultInfo<CloudApiInfo> BatchProcessingSmsSend(Context ctx, CloudSMSInfo smsInfo, int batchCnt)
        {
            // Successful starts true and only BatchSendMsg can clear it, so the combined result is
            // successful only when every batch succeeded. Result holds the reply of the last
            // successful batch, and Message collects every failure.
            var batchResult = new ResultInfo<CloudApiInfo>(string.Empty, null) { Successful = true };
            //short信息为空或者小于某一个数
            if (smsInfo.PhoneInfos == null || smsInfo.PhoneInfos.Count <= batchCnt)
            {
                PackagingSMSResult(smsInfo);
                // With 200 or fewer recipients the whole request goes out as one batch, and the
                // request's list is used without copying.
                BatchSendMsg(ctx, batchResult, smsInfo);
                return batchResult;
            }
            //保存原始数据
            var phoneInfos = smsInfo.PhoneInfos;

            //拆分发送数据
            smsInfo.PhoneInfos = new List<PhoneInfo>();
            // The same list object is refilled for each batch. Example with 450 recipients and
            // batchCnt 200: sends happen at i = 199 and i = 399 with 200 each, and the 50 left
            // over are sent after the loop.
            for (int i = 0; i < phoneInfos.Count; i++)
            {
                smsInfo.PhoneInfos.Add(phoneInfos[i]);
                if (smsInfo.PhoneInfos.Count >= batchCnt)
                {
                    BatchSendMsg(ctx, batchResult, smsInfo);
                    // Clear runs only after BatchSendMsg has sent this batch and saved its rows.
                    smsInfo.PhoneInfos.Clear();
                }
            }
            //发送剩余只
            if (smsInfo.PhoneInfos.Count > 0)
            {
                BatchSendMsg(ctx, batchResult, smsInfo);
            }

            return batchResult;
        }

        private void BatchSendMsg(Context ctx, ResultInfo<CloudApiInfo> batchResult, CloudSMSInfo smsInfo)
        {
            // Each batch gets a fresh record, so its success or error rows cover only this batch's
            // recipients.
            var smsResult = PackagingSMSResult(smsInfo);

            var result = InnerSendSMSbyKingdee(ctx, smsInfo, smsResult);
            if (result.Successful)
            {
                batchResult.Result = result.Result;
                SaveSendSMSResult(ctx, smsResult);
            }
            else
            {
                batchResult.Successful = false;
                // Message starts empty, so after one failed batch it reads " | <error>"; each
                // further failure appends another " | <error>".
                batchResult.Message = batchResult.Message + " | " + result.Message;
                PackagingErrorMsgAndSave(ctx, smsResult, result);
            }
        }

        /// <summary>
        /// Seeds a send record from the request's message type, recipients, detail, sms type and
        /// content. The send methods later fill in the vendor, the count and the outcome.
        /// </summary>
        private SMSResult PackagingSMSResult(CloudSMSInfo smsInfo)
        {
            var result = new SMSResult()
            {
                SMSMessageType = smsInfo.MessageType,
                PhoneInfos = smsInfo.PhoneInfos,
                MessgeDetail = smsInfo.MessgeDetail,
                smsType = smsInfo.smsType,
                MsgContent = smsInfo.SMSMessage
            };
            return result;
        }

        private void PackagingErrorMsgAndSave(Context ctx, SMSResult smsResult, ResultInfo<CloudApiInfo> result)
        {
            // Copies the failure code and text onto the record; the save then writes one error row
            // per non-empty phone.
            smsResult.Errorcode = result.ErrorCode;
            smsResult.ErrorMsg = result.Message;
            SaveSendErrorSMSResult(ctx, smsResult);
        }


        /// <summary>
        /// Flattens entries whose Phone holds several numbers. Example: one entry with "a;;b;"
        /// becomes two entries, a and b, each keeping the original ReceiverUser and ReceiverName;
        /// empty pieces are dropped. Entries without ';' are kept as they are, and a null or empty
        /// list is left untouched.
        /// </summary>
        private void PhonesSplitBySemicolon(CloudSMSInfo smsInfo)
        {
            if (smsInfo.PhoneInfos == null || smsInfo.PhoneInfos.Count == 0)
            {
                return;
            }
            List<PhoneInfo> phoneInfos = new List<PhoneInfo>();
            foreach (PhoneInfo phoneInfo in smsInfo.PhoneInfos)
            {
                var phones = ObjectUtils.GetString(phoneInfo.Phone);
                if (phones.Contains(SEMICOLON_CHAR))
                {
                    var phonesArr = phones.Split(SEMICOLON_CHAR);
                    foreach (var item in phonesArr)
                    {
                        if (string.IsNullOrEmpty(item))
                        {
                            continue;
                        }
                        var phoneInfoItem = new PhoneInfo(phoneInfo.ReceiverUser, item, phoneInfo.ReceiverName);
                        phoneInfos.Add(phoneInfoItem);
                    }
                }
                else
                {
                    phoneInfos.Add(phoneInfo);
                }
            }
            smsInfo.PhoneInfos = phoneInfos;
        }

        /// <summary>
        /// 计算将要发送的短信数量
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="smsInfo"></param>
        /// <returns></returns>
        private int CalCurSendSmsCnt(Context ctx, CloudSMSInfo smsInfo)
        {
            // Counts message parts for the usage reminder. Empty content or no recipients gives 0;
            // otherwise it is parts per message times recipients. Example: a 140-character text is
            // ceil(140/67) = 3 parts, so 4 recipients give 12.
            if (string.IsNullOrEmpty(smsInfo.SMSMessage))
            {
                return 0;
            }

            var singleSMSCnt = GetSMScount(ctx, smsInfo.SMSMessage);

            if (smsInfo.PhoneInfos == null || smsInfo.PhoneInfos.Count == 0)
            {
                return 0;
            }

            var phoneCnt = smsInfo.PhoneInfos.Count;
            return singleSMSCnt * phoneCnt;
        }

        #endregion


        /// <summary>
        /// 内部调用云短信发送接口
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="smsInfo"></param>
        /// <returns></returns>
        private ResultInfo<CloudApiInfo> InnerSendSMSbyKingdee(Context ctx, CloudSMSInfo smsInfo, SMSResult smsResult, bool ischarge = true)
        {
            // The cloud send always takes the mid-server path. Passing ischarge false skips adding
            // the fee to the used count.
            return InnerSendSMSByMidServer(ctx, smsInfo, smsResult, ischarge);

        }

        #region 使用midserver发送
        /// <summary>
        /// Registers this data center with the cloud mid-server in a fixed order: the client, then
        /// the notification template, then the marketing template (created when none is recorded),
        /// then the sign. ClientExistsError and ModelExistError are let through, so the method can
        /// run again; InnerSendSMSByMidServer does rerun it when a send is rejected with certain
        /// codes.
        /// </summary>
        internal ResultInfo<string> InitCloudInfo(Context ctx, int version = 1)
        {
            var signConfig = GetSMSSignConfig(ctx);
            var initInfo = GetCustomInfo(ctx);
            var purchaseSmsCount = UserAmountVerifier.GetSMSLicenseNumber(ctx);
            // The purchased licence count and the version go into the same dictionary that the
            // template and sign steps reuse later, so every key set here is sent with each later
            // call.
            initInfo["purchaseSmsCount"] = purchaseSmsCount.ToString();
            initInfo["versionNumber"] = version.ToString();
            var result = CloudMidServerSMSHelper.InitCloudInfo(initInfo);
            if (!result.Successful && result.ErrorCode != (int)ErrorCode.ClientExistsError)
            {
                return result;
            }
            // With no sign config there are no templates or sign to register. The client result is
            // returned as successful even when it carried ClientExistsError.
            if (signConfig == null)
            {
                result.Successful = true;
                return result;
            }
            if (DynamicObjectUtils.Contains(signConfig, "FModelID"))
            {
                initInfo["templateId"] = ObjectUtils.GetString(signConfig["FModelID"]);
                initInfo["templateType"] = "0";
                initInfo["templateContent"] = ObjectUtils.GetString(signConfig["FSignInfo"]);
                initInfo["templateName"] = ObjectUtils.GetString(signConfig["FSignInfo"]);
                // FModelStatus "0" is sent as state "1" and any other value as "2". The marketing
                // branch below takes its state from the same field.
                initInfo["state"] = ObjectUtils.GetString(signConfig["FModelStatus"]) == "0" ? "1" : "2";
                initInfo["AppID"] = "YOUR_APP_ID";
                initInfo["Limit"] = "100";
                result = CloudMidServerSMSHelper.InitCloudModelInfo(initInfo);
                if (!result.Successful && result.ErrorCode != (int)ErrorCode.ModelExistError)
                {
                    return result;
                }
            }
            // A non-empty FMarketModelID means a marketing template is already recorded and only
            // needs registering. An empty one leads to creating a template through CloudSMSHelper
            // and writing its id back to the sign config.
            if (ObjectUtils.GetString(signConfig["FMarketModelID"]) != string.Empty)
            {
                initInfo["templateId"] = ObjectUtils.GetString(signConfig["FMarketModelID"]);
                initInfo["templateType"] = "1";
                initInfo["templateContent"] = ObjectUtils.GetString(signConfig["FSignInfo"]);
                initInfo["templateName"] = ObjectUtils.GetString(signConfig["FSignInfo"]);
                initInfo["state"] = ObjectUtils.GetString(signConfig["FModelStatus"]) == "0" ? "1" : "2";
                initInfo["AppID"] = "YOUR_APP_ID";
                initInfo["Limit"] = "100";
                result = CloudMidServerSMSHelper.InitCloudModelInfo(initInfo);
                if (!result.Successful && result.ErrorCode != (int)ErrorCode.ModelExistError)
                {
                    return result;
                }
            }  
            else//如果不是行业模板，则重新创建行业模板，然后保存到帐套中（为后续扩展兼容多个模板准备）
            {
                var modelRequest = new CloudSMSModelRequest();
                var signContent = ObjectUtils.GetString(signConfig["FSignInfo"]);
                // The template name is built from "<sign>_<DBId>", cut to 25 characters by
                // GetModelName, and then given the localized marketing suffix.
                var signName = GetModelName(ctx, signContent);
                //营销模板的格式需要有营销标记和回T退订字样
                modelRequest.name = string.Format(ResManager.LoadKDString("{0}_营销", "002002030032091", SubSystemType.BOS), signName);
                modelRequest.type = 1;
                modelRequest.sign_id = ObjectUtils.Object2Int(signConfig["FSignID"],0);
                // The doubled braces in the interpolated string produce the literal text {{.}}.
                // The template content is therefore {{.}} followed by the localized unsubscribe
                // phrase.
                string modelContent = $"{{{{.}}}}{ResManager.LoadKDString("回T退订", "00215181030032859", SubSystemType.BOS)}";
                modelRequest.content = modelContent;
                modelRequest.identificationID = initInfo["identificationId"];
                modelRequest.prod_inst_code = initInfo["prod_inst_code"];
                modelRequest.receivePhone = ObjectUtils.GetString(signConfig["FPhone"]); ;
                var createResult = CloudSMSHelper.CreateSMSModel(modelRequest);
                if (createResult.Successful)
                {
                    // The new id is stored with a market status of "0". The next run then takes
                    // the registration branch above instead of creating another template.
                    signConfig["FMarketModelID"] = createResult.Result.ToString();
                    signConfig["FMarketModelStatus"] = "0";
                    var busInfo = ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BOS_SMSSignConfig");
                    var formMetaData = busInfo as FormMetadata;
                    var businessInfo = formMetaData.BusinessInfo;
                    var retVal = ServiceFactory.GetSystemParameterService(ctx).Save(ctx, businessInfo, signConfig);
                    // A failed save stops initialisation only when at least one validation message
                    // is present; with none, execution goes on to the sign step.
                    if (!retVal.IsSuccess)
                    {
                        var message = string.Empty;
                        foreach (var item in retVal.ValidationErrors)
                        {
                            message += item.Message;
                        }
                        if (!string.IsNullOrEmpty(message))
                        {
                            Logger.Error("SMSService.InitCloudInfo Save", JsonUtil.Serialize(modelRequest, true) + message, null);
                            return new ResultInfo<string>(message, "", false);
                        }
                    }
                }
                else if (!createResult.Successful && createResult.ErrorCode != (int)ErrorCode.ModelExistError)
                {
                    // A ModelExistError from creation is let through and the sign step still runs;
                    // any other failure ends initialisation with that message.
                    Logger.Error("SMSService.InitCloudInfo CreateSMSModel", createResult.Message, null);
                    return new ResultInfo<string>(createResult.Message, "", false);
                }
            }
           
            // The sign step reuses initInfo. Alongside the sign id, content and FSignStatus as
            // state, it still carries the template keys set earlier.
            initInfo["signId"] = ObjectUtils.GetString(signConfig["FSignID"]);
            initInfo["signContent"] = ObjectUtils.GetString(signConfig["FSignInfo"]);
            initInfo["state"] = ObjectUtils.GetString(signConfig["FSignStatus"]);
            var cloudSignResult = CloudMidServerSMSHelper.InitCloudSignInfo(initInfo);

            // Both outcomes of the sign call are reported as successful, so a caller such as the
            // retry in InnerSendSMSByMidServer resends whatever this step returned.
            if (!cloudSignResult.Successful && cloudSignResult.ErrorCode != (int)ErrorCode.SignExistError)
            {
                cloudSignResult.Successful = true;
                return cloudSignResult;
            }
            cloudSignResult.Successful = true;
            return cloudSignResult;
        }

        /// <summary>
        /// Builds "&lt;sign&gt;_&lt;DBId&gt;" capped at 25 characters. Example: sign "ABC" with a
        /// 24-character DBId gives 28 characters, cut to the first 25. A null context gives an
        /// empty string.
        /// </summary>
        private string GetModelName(Context ctx, string signName)
        {
            string modelName = string.Empty;
            if (ctx == null)
            {
                return modelName;
            }
            modelName = signName + "_" + ctx.DBId + string.Empty;
            //modelName = «签名»_数据中心ID_模板名
            if (modelName.Length > 25)
            {
                modelName = StringUtils.SubStr(modelName, 0, 25);
            }
            return modelName;
        }

        private Dictionary<string, string> GetProductIDs(Context ctx)
        {
            // Both keys are always set. identificationId comes from the management center at
            // ManagementSiteUrl; prod_inst_code comes from the current product model, or is empty
            // when there is none. Each call makes a fresh service request.
            Dictionary<string, string> idicts = new Dictionary<string, string>();
            string prod_inst_code = string.Empty;
            string identificationId = string.Empty;
            ManagementCenterServiceProxy serviceProxy = new ManagementCenterServiceProxy();
            serviceProxy.HostURL = KDConfiguration.Current.ManagementSiteUrl;
            // 调用管理接口要使用服务内部地址（会自动取配置文件KDConfiguration.Current.ManagementSiteUrl）
            // 故障转移处理（内部发送请求处理） 20240301 
            identificationId = ObjectUtils.GetString(serviceProxy.GetManageCenterId());

            Kingdee.BOS.ProductModel.KDProduct curProduct = Kingdee.BOS.VerificationHelper.ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
            // The product instance id is looked up for the context's user name.
            prod_inst_code = curProduct == null ? "" : curProduct.GetProductInstanceID(ctx.UserName);
            idicts["prod_inst_code"] = prod_inst_code;
            idicts["identificationId"] = identificationId;
            return idicts;
        }

        public Dictionary<string, string> GetCustomInfo(Context ctx)
        {
            // Builds the client description sent to the mid-server: customer name (the data center
            // name when the product name is blank), data center id, base URL, product serial,
            // client IP, current used count and the two product ids. GetSMSCount runs
            // InintMcSmsInfo first, so this call can start the management-center initialisation.
            Dictionary<string, string> customInfo = new Dictionary<string, string>();
            string customerName = ServiceFactory.GetDataCenterService(ctx).GetProductCustomName(ctx);
            if (customerName.IsNullOrEmptyOrWhiteSpace())
            {
                customerName = ctx.DataCenterName;
            }
            string url = GetRequestUrl(ctx);
            string dataCenterId = ctx.DBId;
            customInfo["customerName"] = customerName;
            customInfo["dataCenterId"] = ctx.DBId;
            customInfo["url"] = url;
            customInfo["prdSerialNo"] = GetProSerialNo(ctx);
            customInfo["ipAddress"] = ctx.IpAddress;
            var curSmsCount = GetSMSCount(ctx);
            customInfo["useSmsCount"] = curSmsCount.ToString();
            var prodInfos = GetProductIDs(ctx);
            foreach (KeyValuePair<string, string> item in prodInfos)
            {
                // Add throws on a duplicate key; the product dictionary holds only prod_inst_code
                // and identificationId, which are not set above.
                customInfo.Add(item.Key, item.Value);
            }
            return customInfo;
        }

        private string GetProSerialNo(Context ctx)
        {
            // An empty serial is returned when no product info is available.
            var productInfo = ServiceFactory.GetDataCenterService(ctx).GetSimpleProductInfo(ctx);
            var prdSerialNo = productInfo == null ? string.Empty : productInfo.ProductRegNO;
            return prdSerialNo;
        }

        private string GetRequestUrl(Context ctx)
        {
            string url = string.Empty;
            if (HttpContext.Current != null)
            {
                if (HttpContext.Current.Request != null)
                {
                    if (HttpContext.Current.Request.Url != null)
                    {
                        url = HttpContext.Current.Request.Url.AbsoluteUri;
                    }
                }
            }
            if (!string.IsNullOrEmpty(url))
            {
                int ind = url.LastIndexOf('/');
                // Everything after the last slash is dropped and the slash is kept; a URL whose
                // only slash is at index 0 is left unchanged.
                if (ind > 0)
                {
                    url = url.Substring(0, ind + 1);
                }
            }
            url = ObjectUtils.GetString(url);
            if (string.IsNullOrEmpty(url))
            {
                url = SmsPullMCSmsInfo.GetPubUrl(ObjectUtils.GetString(ctx.DBId));
            }
            if (url.Length > 100)
            {
                url = url.Substring(0, 90);
            }
            return url;
        }


        private CloudSMSRequest InitCommonParam(Context ctx, CloudSMSRequest request)
        {
            // Stamps the two product ids onto the request in place and returns the same request.
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            request.identificationID = ObjectUtils.GetString(prodInfos["identificationId"]);
            request.prod_inst_code = ObjectUtils.GetString(prodInfos["prod_inst_code"]);

            return request;
        }

        private ResultInfo<CloudApiInfo> InnerSendSMSByMidServer(Context ctx, CloudSMSInfo smsInfo, SMSResult smsResult, bool ischarge = true)
        {
            // Cloud send of one batch. The method resolves real phone numbers, checks the quota,
            // posts through CloudMidServerSMSHelper and retries once after reinitialising on
            // certain codes. It then parses the reply and charges the fee. smsResult is filled for
            // the caller to save; nothing is written to the send tables here.
            var smsCount = 0;
            smsResult.Facilitator = 0;
            smsResult.MessgeDetail = smsInfo.MessgeDetail;
            smsResult.MsgContent = smsInfo.SMSMessage;
            var phones = from item in smsInfo.PhoneInfos.AsEnumerable() select item.Phone;
            var userConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            List<string> phoneNo = new List<string>();
            // With phone encryption on, each PhoneInfo.Phone goes through Descryption and the
            // result is what is sent; the PhoneInfo objects keep their stored values.
            if (userConfig.UserPhoneEncry)
            {
                foreach (PhoneInfo phone in smsInfo.PhoneInfos)
                {
                    string temp_phone = Kingdee.BOS.Util.ObjectUtils.GetString(new FieldEncryptionHelper(ctx).Descryption(phone.Phone, true));
                    phoneNo.Add(temp_phone);
                }
            }
            else
            {
                phoneNo = phones.ToList();
            }

            var smsResultInfo = new ResultInfo<CloudApiInfo>(string.Empty, null) { Successful = false };
            var curSendCnt = GetSMScount(ctx, smsInfo.SMSMessage);
            var purchaseCnt = UserAmountVerifier.GetSMSLicenseNumber(ctx);
            // The quota check uses parts per message times recipients. Example: a 100-character
            // text is ceil(100/67) = 2 parts, so 5 recipients need 10. On refusal, smsResultInfo
            // already holds the reason and code.
            var reValue = CouldSendMsgBySmsCnt(ctx, ctx.TenantId, curSendCnt * phoneNo.Count, purchaseCnt, smsResultInfo);
            if (!reValue)
            {
                return smsResultInfo;
            }

            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            prodInfos["prdSerialNo"] = GetProSerialNo(ctx);
            prodInfos["ipAddress"] = ctx.IpAddress;
            prodInfos["receivePhone"] = string.Join(";", phoneNo); ;
            prodInfos["sendPhone"] = string.Empty;
            prodInfos["businessType"] = ObjectUtils.GetString(smsInfo.MessageType);
            prodInfos["smsContent"] = smsInfo.SMSMessage;
            // 根据业务id获取短信内容
            prodInfos["TemplateId"] = string.IsNullOrWhiteSpace(smsInfo.smscode) ? GetModuleID(ctx, smsInfo.smsType) : smsInfo.smscode;
            // 存储模板类型
            string smstype = GetSmsType(smsInfo.smsType);
            // TemplateType is "0" when smsType is blank and smsType as given otherwise.
            // GetModuleID applies the same default when it chooses the template id above.
            prodInfos["TemplateType"] = smstype;
            prodInfos["purchaseSmsCount"] = purchaseCnt.ToString();
            // prodInfos is the product id dictionary with the request fields added; the retry
            // below posts the very same dictionary.
            var result = CloudMidServerSMSHelper.SendKingdeeSMS(prodInfos);
            // 签名有误，重新初始化
            if (!result.Successful && (result.ErrorCode == (int)ErrorCode.ERROR_105 || result.ErrorCode == 6003 || result.ErrorCode == 6004))
            {
                // Only one retry is made. If reinitialising fails, its code and message are
                // returned; otherwise the send is repeated once and that outcome is parsed below,
                // whatever it is.
                var dealResult = this.InitCloudInfo(ctx);
                if (!dealResult.Successful)
                {
                    smsResultInfo.ErrorCode = dealResult.ErrorCode;
                    smsResultInfo.Message = dealResult.Message;
                    return smsResultInfo;
                }
                result = CloudMidServerSMSHelper.SendKingdeeSMS(prodInfos);
            }

            var returnResult = new CloudApiInfo();
            try
            {
                // errcode and description start from the transport result, so a failed post that
                // has no reply body is reported through this object's errcode.
                returnResult.errcode = result.ErrorCode;
                returnResult.description = result.Message;
                if (result.Successful)
                {
                    // The reply is parsed by recipient count: more than one phone means a
                    // multi-result with one detail entry per phone; one phone means a single
                    // result. Example: detail entries with fees 2 and 2 plus one entry with a
                    // nonzero errcode give smsCount 4, and only those 4 are charged.
                    if (phoneNo.Count() > 1)
                    {
                        var r = new CloudSMSMutliResulteInfo();
                        r = KDObjectConverter.DeserializeObject<CloudSMSMutliResulteInfo>(result.Result);
                        returnResult = r;
                        foreach (var item in r.detail)
                        {
                            if (item.errcode == 0)
                            {
                                smsCount = smsCount + item.fee;
                            }

                        }
                    }
                    else
                    {
                        var r = new CloudSMSSingleResultInfo();
                        r = KDObjectConverter.DeserializeObject<CloudSMSSingleResultInfo>(result.Result);
                        returnResult = r;
                        if (r.errcode == 0)
                        {
                            smsCount = r.fee;
                        }
                    }
                }
                smsResult.result = returnResult;
                smsResultInfo.Result = returnResult;
                // Success is judged from the parsed top-level errcode. A multi reply with errcode
                // 0 therefore counts as sent even when some detail entries failed;
                // SaveSendSMSResult later sorts those out per phone.
                if (returnResult.errcode == 0)
                {
                    smsResult.SMSSendResult = true;
                    smsResultInfo.Successful = true;
                    var logService = ServiceFactory.GetLogService(ctx);
                    // Writes one statistics log entry per call, with the recipient count as the
                    // key value.
                    logService.WriteLog(ctx, new LogObject()
                    {
                        Environment = OperatingEnvironment.Client,
                        Description = ResManager.LoadKDString("发送短信消息统计", "002002000005611", SubSystemType.BOS),
                        ObjectTypeId = "BAS_SMSSENDINFO",
                        OperateName = "sendsmsinfo",
                        pkValue = phoneNo.Count().ToString()
                    });

                    if (ischarge)
                    {
                        // Only the summed fees of entries with errcode 0 are added to the tenant's
                        // used count at the management center.
                        SetSMSCountPrivate(ctx, smsCount);
                    }

                }
                else
                {
                    // A known code is mapped to a localized message; otherwise the server's own
                    // description is shown.
                    var errorMessage = ErrorMessageHelper.GetErrorMessage(returnResult.errcode);

                    if (string.IsNullOrWhiteSpace(errorMessage))
                    {
                        errorMessage = returnResult.description;
                    }
                    Logger.Info("SMSService.InnerSendSMS.Error", string.Format("formData:{0} response:{1}", KDObjectConverter.SerializeObject(prodInfos), result.Result));
                    smsResultInfo.Message = errorMessage;
                    smsResultInfo.ErrorCode = returnResult.errcode;
                }
                // Num and PhoneInfos are set on both outcomes, so the caller's success or error
                // rows cover this batch's recipients.
                smsResult.Num = smsInfo.PhoneInfos.Count;
                smsResult.PhoneInfos = smsInfo.PhoneInfos;
                return smsResultInfo;
            }
            catch (Exception e)
            {
                // A reply that cannot be deserialized ends here as WebException, with the raw
                // reply in the message and the request logged at info level.
                Logger.Info("SMSService.InnerSendSMS", KDObjectConverter.SerializeObject(prodInfos));
                Logger.Info("SMSService.InnerSendSMS.Deserialize.Error", result.Result);
                Logger.Error("SMSService.InnerSendSMS.DeserializeObject", e.Message, e);
                smsResultInfo.Message = string.Format(ResManager.LoadKDString("访问金蝶云网络期间发生错误，详细信息：{0}。", "002024030031737", SubSystemType.BOS), result.Result);
                smsResultInfo.ErrorCode = (int)ErrorCode.WebException;
                return smsResultInfo;
            }
        }

        private ResultInfo<CloudApiInfo> InnerSendSMSbyCloudPlat(Context ctx, CloudSMSInfo smsInfo, SMSResult smsResult, bool ischarge = true)
        {
            // Variant of the cloud send that posts form fields straight to the msgsrv/sms endpoint
            // under MCloudOpenAPI, with client credentials in the query string, instead of using
            // the mid-server helper. Decryption, the quota check, reply parsing and charging
            // follow the same rules as InnerSendSMSByMidServer; there is no reinitialise-and-retry
            // step.
            var smsCount = 0;
            smsResult.Facilitator = 0;
            smsResult.MessgeDetail = smsInfo.MessgeDetail;
            smsResult.MsgContent = smsInfo.SMSMessage;
            var phones = from item in smsInfo.PhoneInfos.AsEnumerable() select item.Phone;

            var userConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            List<string> phoneNo = new List<string>();
            if (userConfig.UserPhoneEncry)
            {
                foreach (PhoneInfo phone in smsInfo.PhoneInfos)
                {
                    string temp_phone = Kingdee.BOS.Util.ObjectUtils.GetString(new FieldEncryptionHelper(ctx).Descryption(phone.Phone, true));
                    phoneNo.Add(temp_phone);
                }
            }
            else
            {
                phoneNo = phones.ToList();
            }

            var smsResultInfo = new ResultInfo<CloudApiInfo>(string.Empty, null) { Successful = false };
            var curSendCnt = GetSMScount(ctx, smsInfo.SMSMessage);
            var purchaseCnt = UserAmountVerifier.GetSMSLicenseNumber(ctx);
            var reValue = CouldSendMsgBySmsCnt(ctx, ctx.TenantId, curSendCnt * phoneNo.Count, purchaseCnt, smsResultInfo);
            if (!reValue)
            {
                return smsResultInfo;
            }
            var url = KDConfiguration.Current.MCloudOpenAPI;
            var apiUrl = url.EndsWith("/") ? $"{KDConfiguration.Current.MCloudOpenAPI}" : $"{KDConfiguration.Current.MCloudOpenAPI}/";

            var businessUrl = string.Format(@"{0}msgsrv/sms?client_id={1}&client_secret={2}",
                apiUrl, "YOUR_APP_ID", "YOUR_CLIENT_SECRET");

            var requestCode = string.Empty;
            var formData = new Dictionary<string, string>();
            // 根据业务id获取短信内容
            formData["smscode"] = string.IsNullOrWhiteSpace(smsInfo.smscode) ? GetModuleID(ctx) : smsInfo.smscode;
            formData["phone"] = string.Join(";", phoneNo);
            formData["content"] = smsInfo.SMSMessage;

            try
            {
                // The post times out after 30000 ms.
                requestCode = RequestUtility.HttpPost(businessUrl, formData, 30000);
            }
            catch (WebException we)
            {
                // A 400 reply still carries the server's error body, so that body is read and
                // parsed like a normal reply. Any other web failure leaves the exception text in
                // requestCode; that text then fails to deserialize and ends in the catch further
                // down.
                var response = we.Response as HttpWebResponse;
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        using (Stream stream = we.Response.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                requestCode = sr.ReadToEnd();
                            }
                        }
                    }
                    else
                    {
                        requestCode = we.Message;
                    }
                }
                else
                {
                    requestCode = we.Message;
                }
                Logger.Info("SMSService.InnerSendSMS", KDObjectConverter.SerializeObject(formData));
                Logger.Error("SMSService.InnerSendSMS", we.Message, we);
            }
            catch (Exception ex)
            {
                // Non-web errors stop at once as WebException; requestCode is still empty at this
                // point, so the message carries no reply text.
                smsResultInfo.ErrorCode = (int)ErrorCode.WebException;
                Logger.Info("SMSService.InnerSendSMS", KDObjectConverter.SerializeObject(formData));
                Logger.Error("SMSService.InnerSendSMS", ex.Message, ex);
                smsResultInfo.Message = string.Format(ResManager.LoadKDString("访问金蝶云网络期间发生错误，详细信息：{0}。", "002024030031737", SubSystemType.BOS), requestCode);
                return smsResultInfo;
            }
            CloudApiInfo errInfo = null;
            try
            {
                // Same single/multi parsing and fee summing as the mid-server path.
                if (phoneNo.Count() > 1)
                {
                    var r = new CloudSMSMutliResulteInfo();
                    r = KDObjectConverter.DeserializeObject<CloudSMSMutliResulteInfo>(requestCode);
                    errInfo = r;
                    foreach (var item in r.detail)
                    {
                        if (item.errcode == 0)
                        {
                            smsCount = smsCount + item.fee;
                        }

                    }
                }
                else
                {
                    var r = new CloudSMSSingleResultInfo();
                    r = KDObjectConverter.DeserializeObject<CloudSMSSingleResultInfo>(requestCode);
                    errInfo = r;
                    if (r.errcode == 0)
                    {
                        smsCount = r.fee;
                    }
                }
                smsResult.result = errInfo;
                smsResultInfo.Result = errInfo;
                if (errInfo.errcode == 0)
                {
                    smsResult.SMSSendResult = true;
                    smsResultInfo.Successful = true;
                    var logService = ServiceFactory.GetLogService(ctx);
                    logService.WriteLog(ctx, new LogObject()
                    {
                        Environment = OperatingEnvironment.Client,
                        Description = ResManager.LoadKDString("发送短信消息统计", "002002000005611", SubSystemType.BOS),
                        ObjectTypeId = "BAS_SMSSENDINFO",
                        OperateName = "sendsmsinfo",
                        pkValue = phoneNo.Count().ToString()
                    });

                    if (ischarge)
                    {
                        SetSMSCountPrivate(ctx, smsCount);
                    }

                }
                else
                {
                    var errorMessage = ErrorMessageHelper.GetErrorMessage(errInfo.errcode);

                    if (string.IsNullOrWhiteSpace(errorMessage))
                    {
                        errorMessage = errInfo.description;
                    }
                    Logger.Info("SMSService.InnerSendSMS.Error", string.Format("formData:{0} response:{1}", KDObjectConverter.SerializeObject(formData), requestCode));
                    // The message shown to the caller includes both the numeric code and the
                    // resolved text.
                    smsResultInfo.Message = string.Format(ResManager.LoadKDString("发送消息失败,详细信息:{0},错误原因:{1}", "002002030033770", SubSystemType.BOS), errInfo.errcode, errorMessage);
                    smsResultInfo.ErrorCode = errInfo.errcode;
                }
                smsResult.Num = smsInfo.PhoneInfos.Count;
                smsResult.PhoneInfos = smsInfo.PhoneInfos;

                return smsResultInfo;
            }
            catch (Exception e)
            {
                Logger.Info("SMSService.InnerSendSMS", KDObjectConverter.SerializeObject(formData));
                Logger.Info("SMSService.InnerSendSMS.Deserialize.Error", requestCode);
                Logger.Error("SMSService.InnerSendSMS.DeserializeObject", e.Message, e);
                smsResultInfo.Message = string.Format(ResManager.LoadKDString("访问金蝶云网络期间发生错误，详细信息：{0}。", "002024030031737", SubSystemType.BOS), requestCode);
                smsResultInfo.ErrorCode = (int)ErrorCode.WebException;
                return smsResultInfo;
            }

        }


        #endregion


        #region 维那多发送短信接口


        private ResultInfo<CloudApiInfo> InnerSendSMSbyWEINADUO(Context ctx, CloudSMSInfo smsInfo, DynamicObject configInfo, SMSResult smsResult)
        {
            // Vendor-1 send: one HTTP GET to the configured gateway host with the credentials, the
            // comma-joined recipients and the text URL-encoded as GB2312. DealSMSAnswer fills
            // smsResult from the parsed reply. The same reply is then read again here to build the
            // ResultInfo for SendMessage. No quota check or fee charging happens on this path.
            var smsResultInfo = new ResultInfo<CloudApiInfo>(string.Empty, null) { Successful = false };

            var url = (string)configInfo["URL"];
            var userName = (string)configInfo["UserName"];
            var password = (string)configInfo["Password"];

            smsResult.Facilitator = VendorChecked.WeiNaDuo;
            smsResult.PhoneInfos = smsInfo.PhoneInfos;
            smsResult.MessgeDetail = smsInfo.MessgeDetail;
            smsResult.MsgContent = smsInfo.SMSMessage;
            var phones = from item in smsInfo.PhoneInfos.AsEnumerable() select item.Phone;
            var piconEncoded = HttpUtility.UrlEncode(smsInfo.SMSMessage, System.Text.Encoding.GetEncoding("GB2312"));

            // Every query value is URL-encoded, but the host from URL is inserted as is and plain
            // http is used. Example: phones p1 and p2 become dst=p1,p2.
            var sendUrl = $"http://{url}/send/gsend.aspx?name={HttpUtility.UrlEncode(userName)}&pwd={HttpUtility.UrlEncode(password)}&dst={string.Join(",", phones.Select(p => HttpUtility.UrlEncode(p)))}&msg={piconEncoded}";

            Dictionary<string, string> result;
            if (this.SendSMS(sendUrl, out result))
            {
                this.DealSMSAnswer(result, smsResult, smsInfo.PhoneInfos);
                if (result == null)
                {
                    smsResultInfo.Successful = false;
                    smsResultInfo.Message = ResManager.LoadKDString("发送维那多短信失败，请检查余额是否为零。", "002002000005302", SubSystemType.BOS);
                }
                Dictionary<string, long> smsToUsr = new Dictionary<string, long>();
                foreach (var item in smsInfo.PhoneInfos)
                {
                    // Because the indexer overwrites, a phone listed twice keeps the ReceiverUser
                    // of its last entry.
                    smsToUsr[item.Phone] = item.ReceiverUser;
                }
                smsResult.Num = Convert.ToInt32(result["num"]);

                var smsSuccessInfo = new List<PhoneInfo>();


                var smsErrorInfo = new CloudApiInfo();
                // Success needs both a success key and a num above 0. Phones in the success list
                // that were not in the request get ReceiverUser -1.
                if (result.ContainsKey("success") && smsResult.Num > 0)
                {

                    string sResult = result["success"];
                    foreach (string sTempStr in sResult.Split(','))
                    {
                        PhoneInfo phoneInfo = new PhoneInfo();
                        phoneInfo.Phone = sTempStr;
                        if (smsToUsr.ContainsKey(sTempStr))
                        {
                            phoneInfo.ReceiverUser = smsToUsr[sTempStr];
                        }
                        else
                        {
                            phoneInfo.ReceiverUser = -1;
                        }
                        smsSuccessInfo.Add(phoneInfo);
                    }
                    smsErrorInfo.errcode = 0;
                    smsResult.SMSSendResult = true;
                    smsResultInfo.Successful = true;
                }
                else
                {
                    smsResultInfo.Successful = false;
                    int errId = (int)API_ErrorType.GeneralError;
                    // errid defaults to GeneralError when the key is absent; when it is present
                    // but not numeric, TryParse leaves 0.
                    if (result.ContainsKey("errid"))
                    {
                        Int32.TryParse(result["errid"].ToString(), out errId);
                    }
                    smsErrorInfo.errcode = errId;
                    smsErrorInfo.description = !result.ContainsKey("err") ? string.Empty : result["err"];
                    // A login failure replaces the gateway's text with a localized hint about the
                    // account name or password.
                    if (errId == (int)API_ErrorType.LoginError)
                    {
                        smsErrorInfo.description = ResManager.LoadKDString("维那多账号或密码错误，请重新输入。", "002002000005301", SubSystemType.BOS);
                    }

                    smsResultInfo.Result = smsErrorInfo;
                    smsResultInfo.ErrorCode = errId;

                    smsResultInfo.Message = smsErrorInfo.description;
                }

            }
            else
            {
                // SendSMS returned false, so there is no reply to parse and the failure is
                // reported as a network error.
                smsResultInfo.ErrorCode = (int)ErrorCode.WebException;
                smsResultInfo.Successful = false;
                smsResultInfo.Message = ResManager.LoadKDString("访问维那多网络期间发生错误，请检查网络连接。", "002002000005298", SubSystemType.BOS);
            }

            return smsResultInfo;
        }
        #endregion



        private string GetModuleID(Context ctx, string smstype = "0")
        {
            // Picks a template id by type, and a blank type means "0". Each type starts from a
            // built-in default. With a sign config, type "0" uses a non-empty FModelID (when both
            // FModelID and FModelStatus exist) and type "1" uses a non-empty FMarketModelID. Any
            // other type keeps the non-"0" default without reading the config.
            if (smstype == null || string.IsNullOrEmpty(smstype))
            {
                smstype = "0";
            }

            // 默认的模板id
            string defaultModuleId = string.Empty;
            // 语句里默认的数据
            if (smstype == "0")
            {
                defaultModuleId = "10321";
            }
            else
            {
                defaultModuleId = "12189";
            }

            var configInfo = GetSMSSignConfig(ctx);

            if (configInfo == null)
            {
                return defaultModuleId;
            }

            if (smstype.Equals("0") && DynamicObjectUtils.Contains(configInfo, "FModelID") && DynamicObjectUtils.Contains(configInfo, "FModelStatus"))
            {
                var dbModuleId = ObjectUtils.GetString(configInfo["FModelID"]);
                if (!string.IsNullOrEmpty(dbModuleId))
                {
                    defaultModuleId = dbModuleId;
                }
            }
            else if (smstype.Equals("1") && DynamicObjectUtils.Contains(configInfo, "FMarketModelID"))
            {
                var dbModuleId = ObjectUtils.GetString(configInfo["FMarketModelID"]);
                if (!string.IsNullOrEmpty(dbModuleId))
                {
                    defaultModuleId = dbModuleId;
                }
            }
            return defaultModuleId;
        }

        #region 测试短信服务器
        /// <summary>
        /// 测试短信服务器
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public ResultInfo<CloudApiInfo> CheckKingdeeSMSServer(Context ctx)
        {
            // Probes the cloud path by sending a test text to the localized "wrong phone number"
            // string as the only recipient. The send goes through the full mid-server path,
            // including the quota check, with charging off; whatever that send reports is
            // returned.
            var result = new ResultInfo<CloudApiInfo>(string.Empty, null) { Successful = false };
            var smsResult = new SMSResult();
            var smsInfo = new CloudSMSInfo();
            smsInfo.SMSMessage = ResManager.LoadKDString("消息测试", "002002000005299", SubSystemType.BOS);
            List<PhoneInfo> list = new List<PhoneInfo>();
            PhoneInfo phoneInfo = new PhoneInfo();
            phoneInfo.Phone = ResManager.LoadKDString("错误手机号", "002002000005300", SubSystemType.BOS);
            list.Add(phoneInfo);
            smsInfo.PhoneInfos = list;
            result = InnerSendSMSbyKingdee(ctx, smsInfo, smsResult, false);
            return result;
        }
        #endregion

        #region 中间层初始化信息
        /// <summary>
        /// 初始化授权
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private bool InintMcSmsInfo(Context ctx)
        {
            //SaveInitMCSmsInfoInCache
            string itemCacheKey = GetInitMCSmsInfoKey(ctx);
            // Runs the management-center SMS initialisation at most once per data center and
            // tenant every 72 hours: a cached marker returns true straight away. The request
            // carries the tenant, the data center, the special-customer flag and the count already
            // sent, taken from GetSourceSmsCnt.
            string cacheValue = CacheUtil.GetCache("BAS", "InintMcSmsInfo", itemCacheKey) as string;
            if (!string.IsNullOrEmpty(cacheValue))
            {
                return true;
            }
            // 初始化可用短信数量
            var service = new ManagementCenterServiceProxy();
            service.HostURL = KDConfiguration.Current.ManagementSiteUrl;
            var initSmsModel = new Kingdee.BOS.ProductModel.Sms.InitSmsModel();
            initSmsModel.TenantId = ctx.TenantId;
            initSmsModel.DbId = ctx.DBId;
            initSmsModel.SpecialCust = IsSpecialCustomer(ctx);
            int sourceCnt = GetSourceSmsCnt(ctx);
            initSmsModel.SendedCnt = sourceCnt;
            Kingdee.BOS.ProductModel.Sms.SmsInitRltModel retModel = service.InitSmsInfo(initSmsModel);
            if (retModel.SucessFlg)
            {
                // The marker is cached before SyncInitValueToMidServer runs. That call reaches
                // GetCustomInfo, then GetSMSCount, then this method again, and the re-entry stops
                // at the cache check instead of initialising a second time.
                CacheUtil.SetCache("BAS", "InintMcSmsInfo", itemCacheKey, "s", new TimeSpan(72, 0, 0));
                if (retModel.FirstTimeInit)
                {
                    // The starting count is pushed to the mid-server only on the very first
                    // initialisation.
                    SyncInitValueToMidServer(ctx, sourceCnt);
                }
            }
            else
            {
                // A failure is logged with both the request and the reply and is not cached, so
                // the next call tries again.
                Logger.Info("BAS", string.Format(@"SMSService.InintMcSmsInfo inP = {0}, outP = {1}",
                        JsonUtil.Serialize(initSmsModel, true), JsonUtil.Serialize(retModel, true)));
            }
            return retModel.SucessFlg;
        }

        private string GetInitMCSmsInfoKey(Context ctx)
        {
            // The key is DBId and TenantId joined with no separator.
            return ctx.DBId + ctx.TenantId;
        }

        internal bool IsSpecialCustomer(Context ctx)
        {
            // True when the parameter table holds a row with one fixed FID.
            string sql = @"select count(1) from T_BAS_SYSPARAMETER where fid = 'BA0EF69A518740D7906636D2DF6AA03D'";
            var result = DBUtils.ExecuteScalar<int>(ctx, sql) > 0 ? true : false;
            return result;
        }


        private int GetSmsSendBillCnt(Context ctx)
        {
            // Total of the FCount values stored in the success table, meaning the parts recorded
            // as sent.
            var sql = "select sum(FCount) cnt from T_BAS_SMSSENDINFO";
            var result = DBUtils.ExecuteScalar<int>(ctx, sql);
            return result;
        }

        private int GetSourceSmsCnt(Context ctx)
        {
            // Works out how many messages already count as sent for the tenant. With exactly one
            // T_BAS_INTERPOSEMESINFO row, a blank FINITVALUE (empty or a single space) takes the
            // larger of the tenant's recorded maximum and the local FCount total, and a filled one
            // uses GetInitValue. With zero or several rows the same larger-of rule applies.
            // Example: a maximum of 120 and a local total of 150 give 150.
            var sql = "select FINITVALUE from T_BAS_INTERPOSEMESINFO  where FTENANTID = @FTENANTID";
            var tenantId = ctx.TenantId;
            if (string.IsNullOrEmpty(tenantId))
            {
                tenantId = "89757";
            }
            // The tenant id is bound as a parameter, never spliced into the SQL.
            var dataS = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, new SqlParam("@FTENANTID", KDDbType.String, tenantId));
            int oldValue = 0;
            if (dataS.Count == 1)
            {
                var initValue = ObjectUtils.GetString(dataS[0]["FINITVALUE"]);
                if (string.IsNullOrEmpty(initValue) || initValue == " ")
                {
                    oldValue = Kingdee.BOS.App.Core.BaseService.SMSInnerServiceHelper.GetMaxSmsCntByTenantId(ctx, tenantId);
                    var billCnt = this.GetSmsSendBillCnt(ctx);
                    if (oldValue < billCnt)
                    {
                        oldValue = billCnt;
                    }
                }
                else
                {
                    oldValue = Kingdee.BOS.App.Core.BaseService.SMSInnerServiceHelper.GetInitValue(ctx, tenantId);
                }
            }
            else
            {
                var oldMaxValue = SMSInnerServiceHelper.GetMaxSmsCntByTenantId(ctx, tenantId);
                oldValue = GetSmsSendBillCnt(ctx);
                if (oldMaxValue > oldValue)
                {
                    oldValue = oldMaxValue;
                }
            }
            return oldValue;
        }




        private bool CouldSendMsgBySmsCnt(Context ctx, string tenantId, int preSendCnt, long purchaseCnt, ResultInfo<CloudApiInfo> result)
        {
            // Gate run before every cloud send. Initialisation must succeed, the latest counts are
            // pulled, and the management center returns prepared and actual counts for this send;
            // -1 in either is reported as modified data. The send is refused if either count plus
            // preSendCnt exceeds purchaseCnt. Example: purchase 1000, actual 950, prepared 960: a
            // send of 40 passes (1000), but 41 fails (1001).
            var reValue = InintMcSmsInfo(ctx);
            if (!reValue)
            {
                result.Successful = false;
                result.ErrorCode = (int)ErrorCode.DBEditErrorCode;
                result.Message = ResManager.LoadKDString("您好,您的短信消息数据初始化失败，请联系管理员进行处理，谢谢！", "002002000019578", SubSystemType.BOS);
                return false;
            }
            var url = GetRequestUrl(ctx);
            SmsPullMCSmsInfo.Execute(ctx, url);
            var smsCntInfo = GetPrepareSmsCount(tenantId, preSendCnt);
            if (smsCntInfo.ActualSendCount == -1 || smsCntInfo.PrepareSendCount == -1)
            {
                result.Successful = false;
                result.ErrorCode = (int)ErrorCode.MidServerSMSEditError;
                result.Message = ResManager.LoadKDString("您好,您的短信消息数据已经被修改，请联系管理员进行处理，谢谢！", "002002000005609", SubSystemType.BOS);
                return false;
            }
            if (smsCntInfo.PrepareSendCount + preSendCnt > purchaseCnt || smsCntInfo.ActualSendCount + preSendCnt > purchaseCnt)
            {
                result.Successful = false;
                result.ErrorCode = (int)ErrorCode.MBMsgInsufficientBalance;
                result.Message = ResManager.LoadKDString("您好,您的短信消息剩余数不足，无法发送短信，请联系管理员进行购买，谢谢！", "002002000005610", SubSystemType.BOS);
                return false;
            }
            return true;
        }

        private Kingdee.BOS.ProductModel.Sms.PrepareSendSmsInfo GetPrepareSmsCount(string tenantId, int preSendCnt)
        {
            // Each call builds a new proxy against ManagementSiteUrl.
            var service = new ManagementCenterServiceProxy();
            service.HostURL = KDConfiguration.Current.ManagementSiteUrl;
            return service.GetPrepareSmsCount(tenantId, preSendCnt);
        }

        public int GetSMSCount(Context ctx)
        {
            // Initialisation is attempted first but its result is not checked; the used count is
            // then read for the tenant.
            InintMcSmsInfo(ctx);
            var service = new ManagementCenterServiceProxy();
            service.HostURL = KDConfiguration.Current.ManagementSiteUrl;
            var resultNum = service.GetSMSCount(ctx.TenantId);
            return resultNum;
        }
        #endregion

        #region 辅助方法
        public int GetSMScount(Context ctx, string smsMessage)
        {
            // Message parts by character length: up to 70 characters is one part, and anything
            // longer is ceil(length/67). Examples: 70 gives 1, 71 gives 2, 134 gives 2, 135 gives
            // 3. An empty text counts as 1, a null text throws, and ctx is not used.
            decimal sms_count = 0;
            decimal msg_size = (decimal)smsMessage.Length;
            if (msg_size > 70)
            {
                sms_count = Math.Ceiling(msg_size / 67);
            }
            else
            {
                sms_count = 1;
            }
            return decimal.ToInt32(sms_count);
        }

        private bool SetSMSCountPrivate(Context ctx, int smsAddCount)
        {
            // Adds smsAddCount to the tenant's used count at the management center and returns the
            // service's flag.
            var service = new ManagementCenterServiceProxy();
            service.HostURL = KDConfiguration.Current.ManagementSiteUrl;
            var result = service.SetSMSCount(ctx.TenantId, smsAddCount);
            return result;
        }

        public bool SetSMSCount(Context ctx, int smsaddcount)
        {
            // Throws on every call; the sends in this class add to the count through
            // SetSMSCountPrivate.
            throw new Exception("not allow use");
        }

        #endregion 辅助方法

        #region 短信签名
        public ResultInfo<CloudSMSSignAndModInfo> CreateSMSSign(Context ctx, CloudSMSCreateRequest smsInfo)
        {
            // Each sign and template call from here down to GetSMSModelApproveList stamps the
            // caller's request in place with the two product ids and the product serial, then
            // delegates to CloudSMSHelper.
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            return CloudSMSHelper.CreateSMSSign(smsInfo);
        }

        public ResultInfo<SignInfo> CreateSMSSignature(Context ctx, CloudSMSSignRequest smsInfo)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            return CloudSMSHelper.CreateSMSSignature(smsInfo);
        }

        public ResultInfo<string> UpdateSMSSignature(Context ctx, CloudSMSSignRequest smsInfo)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            return CloudSMSHelper.UpdateSMSSignature(smsInfo);
        }

        public ResultInfo<string> DeleteSMSSign(Context ctx, CloudSMSRequest smsInfo, string signID)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            // The sign id is passed separately from the stamped request.
            return CloudSMSHelper.DeleteSMSSign(smsInfo, signID);
        }

        public ResultInfo<List<CloudSMSSignInfo>> GetSMSSignatureList(Context ctx, CloudSMSRequest smsInfo)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            return CloudSMSHelper.GetSMSSignatureList(smsInfo);
        }

        public ResultInfo<CloudSMSSignInfo> GetSMSSignature(Context ctx, CloudSMSSigleSignRequest smsInfo)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            return CloudSMSHelper.GetSMSSignature(smsInfo);
        }

        public ResultInfo<List<CloudSMSSignApproveInfo>> GetSMSSignApproveList(Context ctx, CloudSMSRequest smsInfo)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            return CloudSMSHelper.GetSMSSignApproveList(smsInfo);
        }

        public ResultInfo<int> CreateSMSModel(Context ctx, CloudSMSModelRequest smsInfo)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            // The same creation call that InitCloudInfo uses for a marketing template, with the
            // serial number also set.
            return CloudSMSHelper.CreateSMSModel(smsInfo);
        }

        public ResultInfo<string> UpdateSMSModel(Context ctx, CloudSMSModelRequest smsInfo)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            return CloudSMSHelper.UpdateSMSModel(smsInfo);
        }

        public ResultInfo<string> DeleteSMSModel(Context ctx, CloudSMSRequest smsInfo, string modelID)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            // The template id is passed separately from the stamped request.
            return CloudSMSHelper.DeleteSMSModel(smsInfo, modelID);
        }

        public ResultInfo<CloudSMSModelInfo> GetSMSModel(Context ctx, CloudSMSSigleModelRequest smsInfo)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            return CloudSMSHelper.GetSMSModel(smsInfo);
        }

        public ResultInfo<List<CloudSMSModelInfo>> GetSMSModelList(Context ctx, CloudSMSRequest smsInfo)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            return CloudSMSHelper.GetSMSModelList(smsInfo);
        }

        public ResultInfo<List<CloudSMSModelApproveInfo>> GetSMSModelApproveList(Context ctx, CloudSMSRequest smsInfo)
        {
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            smsInfo.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            smsInfo.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            smsInfo.prdSerialNo = GetProSerialNo(ctx);
            return CloudSMSHelper.GetSMSModelApproveList(smsInfo);
        }

        public void DeleteSmsExceptionLog(Context ctx, IEnumerable<int> fids)
        {
            // Deletes error-log rows whose FID is in fids. The ids travel as one structured
            // parameter, and GetSqlWithCardinality builds the inner select over it, aliased b and
            // sized by the id count.
            List<SqlParam> listSqlParam = new List<SqlParam>();
            listSqlParam.Add(new SqlParam("@FIDS", KDDbType.Structured, fids));
            string innerSql = StringUtils.GetSqlWithCardinality(fids.Count(), "@FIDS");
            string sql = string.Format(@" DELETE FROM T_BAS_SMSSENDLOG WHERE EXISTS (" + innerSql + @" WHERE b.FID=T_BAS_SMSSENDLOG.FID) ");
            DBUtils.Execute(ctx, sql, listSqlParam);
        }

        #endregion 短信签名

        internal ResultInfo<object> SyncInitValueToMidServer(Context ctx, int initValue)
        {
            // Pushes the starting used count to the mid-server, together with the product ids, the
            // serial, and the customer name, data center id and URL from GetCustomInfo.
            // InintMcSmsInfo calls this after setting its cache marker.
            CloudSmsSyncInitValueInfo request = new CloudSmsSyncInitValueInfo();
            Dictionary<string, string> prodInfos = GetProductIDs(ctx);
            request.identificationID = prodInfos.ContainsKey("identificationId") ? ObjectUtils.GetString(prodInfos["identificationId"]) : string.Empty;
            request.prod_inst_code = prodInfos.ContainsKey("prod_inst_code") ? ObjectUtils.GetString(prodInfos["prod_inst_code"]) : string.Empty;
            request.prdSerialNo = GetProSerialNo(ctx);
            var customInfo = GetCustomInfo(ctx);
            request.useSmsCount = initValue;
            request.customerName = customInfo["customerName"];
            request.dataCenterId = customInfo["dataCenterId"];
            request.url = customInfo["url"];
            return CloudSMSHelper.SyncInitValueToMidServer(ctx, request);
        }


        #region ISMSService 成员

        /// <summary>
        /// 是否已启用短信的配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public bool IsStartSms(Context ctx)
        {
            // False when no config exists, when it has no HasStarted property, or when that value
            // does not convert to true.
            DynamicObject configInfo = this.GetSMSInterfaceConfig(ctx);

            if (configInfo == null)
            {
                return false;
            }

            if (!DynamicObjectUtils.Contains(configInfo, "HasStarted"))
            {
                return false;
            }
            bool hasStarted = ObjectUtils.Object2Bool(configInfo["HasStarted"], false);
            return hasStarted;
        }
        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="phone"></param>
        /// <param name="SMSMessage"></param>
        /// <returns></returns>
        public bool SendSMS(Context ctx, List<string> phone, string SMSMessage)
        {
            // Loads the interface config for this context and hands over to the overload that
            // takes a config, which sends and saves the outcome.
            var dataCenterService = ServiceFactory.GetService<IDataCenterService>(ctx);
            Context decCtx = dataCenterService.GetManagementDataCenterContext();
            ISystemParameterService sys = ServiceFactory.GetService<ISystemParameterService>(decCtx);

            DynamicObject configInfo = this.GetSMSInterfaceConfig(ctx);

            return SendSMS(ctx, configInfo, phone, SMSMessage);
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool SendSMS(Context ctx, Kingdee.BOS.Msg.SMSMessageInfo message)
        {
            // Same as the phone-list overload, but the recipients, type and detail come from the
            // message object.
            var dataCenterService = ServiceFactory.GetService<IDataCenterService>(ctx);
            Context decCtx = dataCenterService.GetManagementDataCenterContext();
            ISystemParameterService sys = ServiceFactory.GetService<ISystemParameterService>(decCtx);

            DynamicObject configInfo = this.GetSMSInterfaceConfig(ctx);

            return SendSMS(ctx, configInfo, message);
        }


        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="configInfo">短信配置</param>
        /// <param name="messInfo"></param>
        /// <param name="smsResult"></param>
        /// <returns></returns>
        private bool InnerSendSMS(Context ctx, DynamicObject configInfo, SMSMessageInfo messInfo, SMSResult smsResult)
        {
            // Sends an SMSMessageInfo for the SendSMS overloads that take a config. Vendor 0 goes
            // through the cloud mid-server in one request, without the batching, semicolon
            // splitting or usage reminder that SendMessage applies. Any other vendor value,
            // including the blank default of 3, goes to the HTTP gateway. A missing config or one
            // that is not started throws KDBusinessException.
            smsResult.Facilitator = VendorChecked.WeiNaDuo;
            smsResult.MsgContent = messInfo.SMSMessage;
            smsResult.MessgeDetail = messInfo.MessgeDetail;

            // With nothing to send, false is returned before the config is examined.
            if (messInfo == null || messInfo.PhoneInfos == null || messInfo.PhoneInfos.Count == 0)
            {
                return false;
            }

            if (configInfo == null)
            {
                throw new KDBusinessException("####", ResManager.LoadKDString("短信配置未启用", "002002030008143", SubSystemType.BOS));
            }

            var url = (string)configInfo["URL"];
            var userName = (string)configInfo["UserName"];
            var password = (string)configInfo["Password"];
            var hasStarted = Convert.ToBoolean(configInfo["HasStarted"]);
            // Same vendor parsing as SendMessage: a blank FVendorGroup becomes 3, and non-numeric
            // text throws.
            var facilitator = int.Parse(configInfo["FVendorGroup"].IsNullOrEmptyOrWhiteSpace() ? "3" : configInfo["FVendorGroup"].ToString());
            if (!hasStarted)
            {
                throw new KDBusinessException("####", ResManager.LoadKDString("短信配置未启用", "002002030008143", SubSystemType.BOS));
            }

            if (facilitator == 0)
            {

                if (hasStarted)
                {
                    smsResult.Facilitator = 0;
                    var smsInfo = new CloudSMSInfo();
                    smsInfo.MessageType = messInfo.MessageType;
                    smsInfo.MessgeDetail = messInfo.MessgeDetail;
                    smsInfo.PhoneInfos = messInfo.PhoneInfos;
                    smsInfo.SMSMessage = messInfo.SMSMessage;
                    var cloudResult = new ResultInfo<CloudApiInfo>(string.Empty, null) { Successful = false };
                    // On failure, the cloud message becomes the record's ErrorMsg, which the error
                    // row carries.
                    cloudResult = InnerSendSMSbyKingdee(ctx, smsInfo, smsResult);
                    if (!cloudResult.Successful)
                    {
                        smsResult.ErrorMsg = ObjectUtils.GetString(cloudResult.Message);
                    }
                    return cloudResult.Successful;
                }
            }
            // The gateway needs all three settings; any null one throws with the not-enabled
            // message.
            if (url == null || userName == null || password == null)
            {
                throw new KDBusinessException("####", ResManager.LoadKDString("短信配置未启用", "002002030008143", SubSystemType.BOS));
            }

            var phones = from item in messInfo.PhoneInfos.AsEnumerable() select item.Phone;
            var piconEncoded = HttpUtility.UrlEncode(messInfo.SMSMessage, System.Text.Encoding.GetEncoding("GB2312"));
            var sendUrl = $"http://{url}/send/gsend.aspx?name={HttpUtility.UrlEncode(userName)}&pwd={HttpUtility.UrlEncode(password)}&dst={string.Join(",", phones.Select(p => HttpUtility.UrlEncode(p)))}&msg={piconEncoded}";
            Dictionary<string, string> result;
            if (this.SendSMS(sendUrl, out result))
            {
                // DealSMSAnswer decides the return value: true when the reply's num is above 0.
                return this.DealSMSAnswer(result, smsResult, messInfo.PhoneInfos);
            }
            else
            {
                // A transport failure is recorded on the record itself as WebException, with a
                // localized network hint.
                smsResult.Errorcode = (int)ErrorCode.WebException;
                smsResult.SMSSendResult = false;
                smsResult.ErrorMsg = ResManager.LoadKDString("访问维那多网络期间发生错误，请检查网络连接。", "002002000005298", SubSystemType.BOS);
            }
            return false;
        }

        /// <summary>
        /// 处理返回值
        /// </summary>
        /// <param name="results"></param>
        /// <param name="smsResult"></param>
        /// <param name="allSendPoneInfo"></param>
        /// <returns></returns>
        private bool DealSMSAnswer(Dictionary<string, string> results, SMSResult smsResult, List<PhoneInfo> allSendPoneInfo)
        {
            // Reads a parsed gateway reply into smsResult. Example: num=2&success=p1,p2 gives two
            // PhoneInfos, SMSSendResult true and a return of true; PhoneInfos is replaced with
            // only the phones reported as sent. Listed phones that were not in the request get
            // ReceiverUser -1. A reply without num throws KeyNotFoundException.
            if (results == null || allSendPoneInfo == null || allSendPoneInfo.Count <= 0)
            {
                return false;
            }
            else
            {
                Dictionary<string, long> smsToUsr = new Dictionary<string, long>();
                foreach (var item in allSendPoneInfo)
                {
                    smsToUsr[item.Phone] = item.ReceiverUser;
                }
                smsResult.Num = Convert.ToInt32(results["num"]);
                List<PhoneInfo> outPhone = new List<PhoneInfo>();
                if (results.ContainsKey("success") && smsResult.Num > 0)//发送成功结果写入库中
                {
                    string sResult = results["success"];
                    foreach (string sTempStr in sResult.Split(','))
                    {
                        PhoneInfo phoneInfo = new PhoneInfo();
                        phoneInfo.Phone = sTempStr;
                        if (smsToUsr.ContainsKey(sTempStr))
                        {
                            phoneInfo.ReceiverUser = smsToUsr[sTempStr];
                        }
                        else
                        {
                            phoneInfo.ReceiverUser = -1;
                        }
                        outPhone.Add(phoneInfo);
                    }
                    smsResult.SMSSendResult = true;
                    smsResult.PhoneInfos = outPhone;
                }
                else
                {
                    smsResult.SMSSendResult = false;
                    int errId = (int)API_ErrorType.GeneralError;
                    // Errorcode is set only when errid is present, and the login hint replaces
                    // err's text only when err is also present.
                    if (results.ContainsKey("errid"))
                    {
                        Int32.TryParse(results["errid"].ToString(), out errId);
                        smsResult.Errorcode = errId;
                    }
                    if (results.ContainsKey("err"))
                    {
                        smsResult.ErrorMsg = results["err"];
                        if (errId == (int)API_ErrorType.LoginError)
                        {
                            smsResult.ErrorMsg = ResManager.LoadKDString("维那多账号或密码错误，请重新输入。", "002002000005301", SubSystemType.BOS);
                        }
                    }
                }
                // The return value depends only on num, so a reply with num above 0 but no success
                // key returns true while SMSSendResult is false.
                if (smsResult.Num > 0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// 按分组发送短信
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="MsgToPhoneGroup"></param>
        /// <returns></returns>
        public bool SendSMSByGroup(Context ctx, Dictionary<string, List<string>> MsgToPhoneGroup)
        {
            // Sends each message text to its own phone list using one config load. Returns true if
            // at least one group succeeded and false for an empty dictionary; each group saves its
            // own rows.
            var dataCenterService = ServiceFactory.GetService<IDataCenterService>(ctx);
            Context decCtx = dataCenterService.GetManagementDataCenterContext();
            ISystemParameterService sys = ServiceFactory.GetService<ISystemParameterService>(decCtx);

            DynamicObject configInfo = this.GetSMSInterfaceConfig(ctx);

            bool reValue = false;

            foreach (string message in MsgToPhoneGroup.Keys)
            {
                List<string> phoneList = MsgToPhoneGroup[message];
                reValue |= SendSMS(ctx, configInfo, phoneList, message);
            }

            return reValue;
        }

        /// <summary>
        /// 按分组发送短信
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="MsgToPhoneGroup"></param>
        /// <returns></returns>
        public bool SendSMSByGroup(Context ctx, Dictionary<string, SMSMessageInfo> MsgToPhoneGroup)
        {
            // Same as the phone-list grouping, but each group is a complete message object.
            var dataCenterService = ServiceFactory.GetService<IDataCenterService>(ctx);
            Context decCtx = dataCenterService.GetManagementDataCenterContext();
            ISystemParameterService sys = ServiceFactory.GetService<ISystemParameterService>(decCtx);

            DynamicObject configInfo = this.GetSMSInterfaceConfig(ctx);
            bool reValue = false;
            foreach (string message in MsgToPhoneGroup.Keys)
            {
                var messageInfo = MsgToPhoneGroup[message];
                reValue |= SendSMS(ctx, configInfo, messageInfo);
            }
            return reValue;
        }

        #endregion

        #region 自定义短信接口

        /// <summary>
        /// 发短信
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="SMSConfigInfo"></param>
        /// <param name="phone"></param>
        /// <param name="SMSMessage"></param>
        /// <returns></returns>
        public bool SendSMS(Context ctx, DynamicObject SMSConfigInfo, List<string> phone, string SMSMessage)
        {
            // Every phone is credited to the current user as ReceiverUser. After InnerSendSMS, the
            // record's SMSSendResult is overwritten with the overall outcome, and the message is
            // stored as the APISend type with sms type "0".
            SMSResult smsResult = new SMSResult();
            SMSMessageInfo messInfo = new SMSMessageInfo();
            messInfo.SMSMessage = SMSMessage;
            List<PhoneInfo> phoneList = new List<PhoneInfo>();
            foreach (string p in phone)
            {
                phoneList.Add(new PhoneInfo(ctx.UserId, p));
            }
            messInfo.PhoneInfos = phoneList;
            var success = InnerSendSMS(ctx, SMSConfigInfo, messInfo, smsResult);

            smsResult.SMSSendResult = success;
            smsResult.SMSMessageType = SMSMessageType.APISend;
            smsResult.smsType = "0";
            if (success)
            {
                SaveSendSMSResult(ctx, smsResult);
            }
            else
            {
                SaveSendErrorSMSResult(ctx, smsResult);
            }
            return success;
        }

        public bool SendSMS(Context ctx, DynamicObject SMSConfigInfo, SMSMessageInfo message)
        {
            // The message supplies the type and sms type; the success or error row is then chosen
            // by the overall outcome, as in the other overload.
            SMSResult smsResult = new SMSResult();
            var success = InnerSendSMS(ctx, SMSConfigInfo, message, smsResult);

            smsResult.SMSSendResult = success;
            smsResult.SMSMessageType = message.MessageType;
            smsResult.smsType = ObjectUtils.GetString(message.SmsType);
            if (success)
            {
                SaveSendSMSResult(ctx, smsResult);
            }
            else
            {
                SaveSendErrorSMSResult(ctx, smsResult);
            }
            return success;
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="url"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        private bool SendSMS(string url, out Dictionary<string, string> results)
        {
            // Performs a GET and parses the body as key=value pairs separated by '&'. Returns true
            // only when a reply was read and parsed. On a null url or an exception, results is
            // null; when the request is not an HTTP request, an error dictionary is returned.
            if (url == null)
            {
                results = null;
                return false;
            }

            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            if (request == null)
            {
                results = new Dictionary<string, string>();
                results.Add("error", ResManager.LoadKDString("请求出现问题，无法返回消息信息，请与管理员联系。", "002002000005290", SubSystemType.BOS));
                return false;
            }
            try
            {
                HttpWebResponse resp = request.GetResponse() as HttpWebResponse;
                StreamReader sr = new StreamReader(resp.GetResponseStream(),
                        System.Text.Encoding.Default);
                string output = sr.ReadToEnd();
                string[] pairs = output.Split('&');
                results = new Dictionary<string, string>();

                foreach (string pair in pairs)
                {
                    // Only the text between the first and second '=' is kept as the value. A pair
                    // with no '=' or a repeated key throws and is handled by the catch below as a
                    // failure.
                    string[] item = pair.Split('=');
                    results.Add(item[0], item[1]);
                }

                return true;
            }
            catch (Exception err)
            {
                results = new Dictionary<string, string>();
                results.Add("error", string.Format(ResManager.LoadKDString("请求出现问题，请与管理员联系。{1}{0}", "002002000005291", SubSystemType.BOS), err.Message, Environment.NewLine));
                // Only the part of the URL before '?' is logged, so the credentials in the query
                // string do not reach the log.
                Kingdee.BOS.Log.Logger.Error("BOS SendWeiNaDuoMessage", string.Format("url:{0}\r\n error:{1}", url.Split('?')[0], err.Message), err);
                results = null;
                return false;
            }
        }

        /// <summary>
        /// 测试短信服务器
        /// </summary>
        /// <param name="serverUrl"></param>
        /// <param name="userName"></param>
        /// <param name="passWord"></param>
        /// <returns></returns>
        public SMSCheckResultInfo CheckSMSServer(string serverUrl, string userName, string passWord)
        {
            // Queries the gateway's getfee page with the account: Balance comes from the id key
            // and SendResultId from errid. A failure that still produced an error dictionary is
            // reported as SendResultId 999; when results is null, the default-initialised result
            // is returned.
            string url = string.Format("http://{0}/send/getfee.aspx?name={1}&pwd={2}", serverUrl, HttpUtility.UrlEncode(userName), HttpUtility.UrlEncode(passWord));
            Dictionary<string, string> results;
            SMSCheckResultInfo reValue = new SMSCheckResultInfo();
            if (this.SendSMS(url, out results))
            {
                reValue.Balance = Convert.ToInt32(results["id"]);
                reValue.SendResultId = Convert.ToInt32(results["errid"]);
                if (reValue.SendResultId != (int)API_ErrorType.Success)
                {
                    reValue.SendResultMessage = !results.ContainsKey("err") ? string.Empty : results["err"];
                    if (reValue.SendResultId == (int)API_ErrorType.LoginError)
                    {
                        reValue.SendResultMessage = ResManager.LoadKDString("维那多账号或密码错误，请重新输入。", "002002000005301", SubSystemType.BOS);
                    }
                }
                return reValue;
            }
            if (results != null)
            {
                reValue.SendResultId = 999;
                reValue.SendResultMessage = results["error"];
            }
            return reValue;
        }

        /// <summary>
        /// 修改短信密码
        /// </summary>
        /// <param name="serverUrl"></param>
        /// <param name="userName"></param>
        /// <param name="oldPassWord"></param>
        /// <param name="newPassWord"></param>
        /// <returns></returns>
        public SMSModifyPWReturnInfo ModifySMSPW(string serverUrl, string userName, string oldPassWord, string newPassWord)
        {
            // Sends the old and new password to the gateway's cpwd page. Null means the request or
            // the parsing failed; otherwise SendResultId carries errid, and a message is filled in
            // for non-success codes.
            string url = string.Format(@"http://{0}//send/cpwd.aspx?name={1}&pwd={2}&newpwd={3}", serverUrl, HttpUtility.UrlEncode(userName), HttpUtility.UrlEncode(oldPassWord), HttpUtility.UrlEncode(newPassWord));
            Dictionary<string, string> results;
            if (this.SendSMS(url, out results))
            {
                SMSModifyPWReturnInfo reValue = new SMSModifyPWReturnInfo();
                reValue.SendResultId = Convert.ToInt32(results["errid"]);
                if (reValue.SendResultId != (int)API_ErrorType.Success)
                {
                    reValue.SendResultMessage = !results.ContainsKey("err") ? string.Empty : results["err"];
                    if (reValue.SendResultId == (int)API_ErrorType.LoginError)
                    {
                        reValue.SendResultMessage = ResManager.LoadKDString("维那多账号或密码错误，请重新输入。", "002002000005301", SubSystemType.BOS);
                    }
                }
                return reValue;
            }

            return null;
        }

        /// <summary>
        /// 保存发送短信结果
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="smsResult"></param>
        private void SaveSendSMSResult(Context ctx, SMSResult smsResult)
        {
            // Writes one T_BAS_SMSSENDINFO row per delivered phone in a single batch. Ids are
            // reserved up front, one per recipient, and row i uses fids[i], so skipped phones
            // leave their ids unused. Any exception is logged and goes no further, so a failed
            // save never changes the send's reported outcome.
            if (smsResult.PhoneInfos == null || smsResult.PhoneInfos.Count == 0)
            {
                return;
            }
            try
            {
                SequenceReader reader = new SequenceReader(ctx);
                List<SqlObject> sqlObjectLst = new List<SqlObject>();
                int[] fids = reader.GetSequence<int>("T_BAS_SMSSENDINFO", smsResult.PhoneInfos.Count).ToArray();
                // No parsed cloud reply, as on the gateway paths: every non-blank phone is
                // recorded with the part count worked out from the content. Example: a
                // 100-character text is stored with FCount 2 per phone.
                if (smsResult.result == null)
                {
                    var fee = GetSMScount(ctx, ObjectUtils.GetString(smsResult.MsgContent));
                    for (int i = 0; i < smsResult.PhoneInfos.Count; i++)
                    {
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(smsResult.PhoneInfos[i].Phone))
                        {
                            continue;
                        }
                        SqlObject smSqlObject = AddSqlString(ctx, smsResult, fids[i], smsResult.PhoneInfos[i].Phone, fee, ObjectUtils.GetString(smsResult.PhoneInfos[i].ReceiverName));
                        sqlObjectLst.Add(smSqlObject);
                    }
                }
                else if (smsResult.PhoneInfos.Count() == 1)
                {
                    // One recipient: the reply was parsed as a single result. A row is written
                    // only when its errcode is 0; a failure writes no error row here.
                    var cloudresult = (CloudSMSSingleResultInfo)smsResult.result;
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(smsResult.PhoneInfos[0].Phone))
                    {
                        return;
                    }
                    if (cloudresult.errcode == 0)
                    {
                        SqlObject smSqlObject = AddSqlString(ctx, smsResult, fids[0], smsResult.PhoneInfos[0].Phone, cloudresult.fee, smsResult.PhoneInfos[0].ReceiverName);
                        sqlObjectLst.Add(smSqlObject);
                    }

                }
                else
                {
                    // Several recipients: each phone is matched to its detail entry by exact phone
                    // text. A success writes a row with that entry's fee; a failure writes a
                    // separate error-log row with the entry's code and description. A phone with
                    // no matching entry is not recorded at all.
                    var cloudresult = (CloudSMSMutliResulteInfo)smsResult.result;
                    var details = cloudresult.detail;
                    for (int i = 0; i < smsResult.PhoneInfos.Count; i++)
                    {
                        if (smsResult.PhoneInfos[i].Phone == null || smsResult.PhoneInfos[i].Phone.Trim() == string.Empty)
                        {
                            continue;
                        }
                        var detail = details.FirstOrDefault(a => a.phone == smsResult.PhoneInfos[i].Phone);
                        if (detail != null)
                        {
                            if (detail.errcode == 0)
                            {
                                SqlObject smSqlObject = AddSqlString(ctx, smsResult, fids[i], smsResult.PhoneInfos[i].Phone, detail.fee, ObjectUtils.GetString(smsResult.PhoneInfos[i].ReceiverName));
                                sqlObjectLst.Add(smSqlObject);
                            }
                            else
                            {
                                var errorSmsResult = new SMSResult()
                                {
                                    SMSMessageType = smsResult.SMSMessageType,
                                    Facilitator = smsResult.Facilitator,
                                    MessgeDetail = smsResult.MessgeDetail,
                                    MsgContent = smsResult.MsgContent,
                                    smsType = smsResult.smsType,
                                    Ispay = smsResult.Ispay,
                                    SMSSendResult = false
                                };
                                errorSmsResult.Errorcode = detail.errcode;
                                errorSmsResult.ErrorMsg = detail.desc;
                                errorSmsResult.PhoneInfos = new List<PhoneInfo>() { smsResult.PhoneInfos[i] };
                                SaveSendErrorSMSResult(ctx, errorSmsResult);

                            }
                        }
                    }
                }


                if (sqlObjectLst.Count > 0)
                {
                    DBUtils.ExecuteBatch(ctx, sqlObjectLst);
                }
            }
            catch (Exception err)
            {
                Kingdee.BOS.Log.Logger.Error("BOS SaveSendSMSResult ", err.Message, err);
            }
        }


        /// <summary>
        /// 组成数据库操作
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="smsResult"></param>
        /// <param name="fid"></param>
        /// <param name="phone"></param>
        /// <param name="fee"></param>
        /// <param name="receiverName"></param>
        private SqlObject AddSqlString(Context ctx, SMSResult smsResult, int fid, string phone, int fee, string receiverName)
        {
            // Builds one parameterised insert for the success table. FStatus is "0" for a sent
            // message and "1" otherwise, and FIspay likewise stores the negation of Ispay as 0 or
            // 1. FReceiver holds the current user id, not the recipient's.
            long userId = ctx.UserId;
            // Enum.Parse on the numeric text gives back the same number, so messageType and
            // facilitator are just the enum values as integers.
            int messageType = (int)Enum.Parse(typeof(SMSMessageType), ((int)smsResult.SMSMessageType).ToString(), false);
            int facilitator = (int)Enum.Parse(typeof(Kingdee.BOS.BusinessEntity.Mobile.VendorChecked), ((int)smsResult.Facilitator).ToString(), false);
            string msgDetail = ObjectUtils.GetString(smsResult.MessgeDetail);
            string sMsgContent = ObjectUtils.GetString(smsResult.MsgContent);
            // 追加签名在短信内容中
            sMsgContent = string.Format("【{0}】{1}", GetSignName(ctx), sMsgContent);
            // Example: sign ABC and content Hello are stored as 【ABC】Hello, and the truncation
            // below applies to the combined text.
            var sSMsgtype = GetSmsType(smsResult.smsType);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(receiverName))
            {
                // A blank receiver name is replaced by the first user name found for this phone.
                receiverName = new UserService().GetUserNameByPhone(ctx, new List<string>() { phone }).FirstOrDefault();
                receiverName = ObjectUtils.GetString(receiverName);
            }

            // 对手机号码进行加密
            string cPhone = phone;
            UserOptionConfig userConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);
            if (userConfig.UserPhoneEncry)
            {
                // With phone encryption on, FPhone holds the encrypted value and FPHONE_SHA the
                // SHA-256 hash of that encrypted value; with it off, both columns hold the plain
                // phone.
                phone = ObjectUtils.GetString(new FieldEncryptionHelper(ctx).Encryption(phone, true));
                cPhone = AesEncrypUtils.GetSha256Hash(phone);
            }

            string sql = @"INSERT INTO T_BAS_SMSSENDINFO(FID, FStatus, FCount, FPhone, FReceiver, FType, FSendTime,FIspay,FFacilitator,FRECEIVERNAME,FMESSAGEDETAIL,FMSGCONTENT,FPHONE_SHA,FSMSTYPE) 
                                values(@FID, @FStatus, @FCount, @FPhone, @FReceiver, @FType, @FSendTime, @FIspay, @FFacilitator, @FRECEIVERNAME, @FMESSAGEDETAIL, @FMSGCONTENT, @FPHONE_SHA, @FSMSTYPE)";
            List<SqlParam> dbPars = new List<SqlParam>();
            dbPars.Add(new SqlParam("@FID", DbType.Int32, fid));
            dbPars.Add(new SqlParam("@FStatus", DbType.String, (Convert.ToInt32(!smsResult.SMSSendResult)).ToString()));
            dbPars.Add(new SqlParam("@FCount", DbType.Int32, fee));
            dbPars.Add(new SqlParam("@FPhone", DbType.String, phone));
            dbPars.Add(new SqlParam("@FReceiver", DbType.Int32, userId));
            dbPars.Add(new SqlParam("@FType", DbType.AnsiString, messageType.ToString()));
            dbPars.Add(new SqlParam("@FSendTime", DbType.DateTime, DateTime.Now));
            dbPars.Add(new SqlParam("@FIspay", DbType.AnsiString, (Convert.ToInt32(!smsResult.Ispay)).ToString()));
            dbPars.Add(new SqlParam("@FFacilitator", DbType.AnsiString, facilitator.ToString()));
            // Receiver name and detail keep at most 50 characters and content at most 450.
            dbPars.Add(new SqlParam("@FRECEIVERNAME", DbType.String, receiverName.Length < 50 ? receiverName : receiverName.Substring(0, 50)));
            dbPars.Add(new SqlParam("@FMESSAGEDETAIL", DbType.String, msgDetail.Length < 50 ? msgDetail : msgDetail.Substring(0, 50)));
            dbPars.Add(new SqlParam("@FMSGCONTENT", DbType.String, sMsgContent.Length < 450 ? sMsgContent : sMsgContent.Substring(0, 450)));
            dbPars.Add(new SqlParam("@FPHONE_SHA", DbType.String, cPhone));
            dbPars.Add(new SqlParam("@FSMSTYPE", DbType.String, sSMsgtype));

            SqlObject smSqlObject = new SqlObject(sql, dbPars);
            return smSqlObject;
        }

        /// <summary>
        /// 获取签名名称
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private string GetSignName(Context ctx)
        {
            // FApproveSign comes from the sign config, or the brand's default cloud sign name is
            // used when no config exists.
            var configInfo = GetSMSSignConfig(ctx);
            if (configInfo == null)
            {
                return BrandResourceHelper.GetCloudSmsDefaultSignName();
            }
            return ObjectUtils.GetString(configInfo["FApproveSign"]);
        }

        /// <summary>
        /// 保存发送错误的短信
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="smsResult"></param>
        private void SaveSendErrorSMSResult(Context ctx, SMSResult smsResult)
        {
            // Writes one T_BAS_SMSSENDLOG row per non-empty phone, each with its own sequence id
            // and its own immediate insert rather than a batch. Send time comes from the
            // database's NOW(). Exceptions are logged and go no further.
            if (smsResult.PhoneInfos == null || smsResult.PhoneInfos.Count == 0)
            {
                return;
            }
            try
            {
                SequenceReader reader = new SequenceReader(ctx);
                var phones = smsResult.PhoneInfos.Where(a => { return !StringUtils.IsEmpty(a.Phone); }).Select(a => a.Phone);
                var idList = phones.ToList();
                int messageType = (int)Enum.Parse(typeof(SMSMessageType), ((int)smsResult.SMSMessageType).ToString(), false);
                int facilitator = (int)Enum.Parse(typeof(Kingdee.BOS.BusinessEntity.Mobile.VendorChecked), ((int)smsResult.Facilitator).ToString(), false);
                string sMsgDetail = ObjectUtils.GetString(smsResult.MessgeDetail);
                var sSMsgtype = GetSmsType(smsResult.smsType);

                UserOptionConfig userConfig = ServiceFactory.GetUserXunTongService(ctx).GetUserOperationConfig(ctx);

                foreach (var item in smsResult.PhoneInfos)
                {
                    var tempPhone = item.Phone;
                    if (!string.IsNullOrEmpty(tempPhone))
                    {
                        string cPhone = tempPhone;
                        if (userConfig.UserPhoneEncry)
                        {
                            tempPhone = ObjectUtils.GetString(new FieldEncryptionHelper(ctx).Encryption(tempPhone, true));
                            cPhone = AesEncrypUtils.GetSha256Hash(tempPhone);
                        }
                        string rcName = ObjectUtils.GetString(item.ReceiverName);
                        var errSids = reader.GetSequence<int>("T_BAS_SMSSENDLOG", 1).ToArray();
                        string sql = @"INSERT INTO T_BAS_SMSSENDLOG(FID, FPhone, FReceiver, FType, FSendTime,FFacilitator,FMSGCONTENT,FErrorCode,FErrorInfo,FRECEIVERNAME,FMESSAGEDETAIL,FPhone_SHA,FSMSTYPE) 
                                values(@FID, @FPhone, @FReceiver, @FType, NOW(), @FFacilitator, @FMSGCONTENT, @FErrorCode, @FErrorInfo, @FRECEIVERNAME, @FMESSAGEDETAIL, @FPhone_SHA, @FSMSTYPE)";
                        List<SqlParam> dbPars = new List<SqlParam>();
                        dbPars.Add(new SqlParam("@FID", DbType.Int32, errSids[0]));
                        dbPars.Add(new SqlParam("@FPhone", DbType.String, tempPhone));
                        // FReceiver here is the current user's name, whereas the success table
                        // stores the user id.
                        dbPars.Add(new SqlParam("@FReceiver", DbType.String, ctx.UserName));
                        dbPars.Add(new SqlParam("@FType", DbType.Int32, messageType));
                        dbPars.Add(new SqlParam("@FFacilitator", DbType.AnsiString, facilitator.ToString()));
                        dbPars.Add(new SqlParam("@FMSGCONTENT", DbType.String, smsResult.MsgContent.Length <= 450 ? smsResult.MsgContent : smsResult.MsgContent.Substring(0, 450)));
                        dbPars.Add(new SqlParam("@FErrorCode", DbType.Int32, smsResult.Errorcode));
                        // Error text keeps at most 126 characters. A receiver name of 50
                        // characters or more becomes its first 45 characters plus "...", 48 in
                        // all.
                        dbPars.Add(new SqlParam("@FErrorInfo", DbType.String, smsResult.ErrorMsg.Length <= 126 ? smsResult.ErrorMsg : smsResult.ErrorMsg.Substring(0, 126)));
                        dbPars.Add(new SqlParam("@FRECEIVERNAME", DbType.String, rcName.Length < 50 ? rcName : string.Format("{0}{1}", rcName.Substring(0, 45), "...")));
                        dbPars.Add(new SqlParam("@FMESSAGEDETAIL", DbType.String, sMsgDetail.Length < 50 ? sMsgDetail : sMsgDetail.Substring(0, 50)));
                        dbPars.Add(new SqlParam("@FPhone_SHA", DbType.String, cPhone));
                        dbPars.Add(new SqlParam("@FSMSTYPE", DbType.String, sSMsgtype));
                        DBUtils.Execute(ctx, sql, dbPars);
                    }
                }
            }
            catch (Exception err)
            {
                Kingdee.BOS.Log.Logger.Error("BOS SaveSendErrorSMSResult ", err.Message, err);
            }
        }

        private string GetSmsType(string smsType)
        {
            // A blank or whitespace sms type is treated as "0".
            string sSMsgtype = string.Empty;
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(smsType))
            {
                sSMsgtype = "0";
            }
            else
            {
                sSMsgtype = smsType;
            }

            return sSMsgtype;
        }
        #endregion




        #region 消息发送接口


        public bool SendMessage(Context ctx, IMessageSendInfo<IMsgUser> msgSendInfo, bool outboxToo = false)
        {
            // Both public overloads share InnerSendMessage; the converters pick up the bill-aware
            // overload's extra fields through a type check.
            return this.InnerSendMessage(ctx, msgSendInfo, outboxToo);
        }

        public bool SendMessage(Context ctx, IMessageSendWithBillInfo<IMsgUser> msgSendInfo, bool outboxToo = false)
        {
            return this.InnerSendMessage(ctx, msgSendInfo, outboxToo);
        }

        private bool InnerSendMessage(Context ctx, IMessageSendInfo<IMsgUser> msgSendInfo, bool outboxToo = false)
        {
            // Writes an in-app message: one Message row per receiver, each cloned from one
            // template with its own sequence id, plus a sent-box record when outboxToo is set.
            // Returns false only when there are no receivers or the sent-box save does not return
            // exactly one object.
            if (msgSendInfo == null ||
                msgSendInfo.Receivers == null ||
                msgSendInfo.Receivers.Count() == 0)
            {
                return false;
            }

            var receivers = from u in msgSendInfo.Receivers select u;
            List<IMsgUser> lstMsgUser = receivers.ToList();
            string receiversStr = string.Empty;

            foreach (IMsgUser mUser in lstMsgUser)
            {
                if (receiversStr == string.Empty)
                {
                    receiversStr = mUser.Name;
                }
                else
                {
                    receiversStr = receiversStr + "," + mUser.Name;
                }
            }
            // The comma-joined receiver names are capped at 510 characters. Example: receivers A
            // and B give "A,B".
            if (receiversStr.Length > 510)
            {
                receiversStr = receiversStr.Substring(0, 510);
            }
            string sendMsgId = string.Empty;
            if (outboxToo)
            {
                MessageSend msgCloneForSend = this.SendInfo2MessageSend(ctx, msgSendInfo);
                msgCloneForSend.ReceiversDisp = receiversStr;
                var saveSendService = ServiceHelper.GetService<Kingdee.BOS.Contracts.ISaveService>();
                DynamicObject[] sendRet = saveSendService.Save(ctx, new DynamicObject[] { msgCloneForSend });
                if (sendRet == null || sendRet.Count() != 1)
                {
                    return false;
                }
                // The sent-box id links every receiver's Message through SendMsgId; without
                // outboxToo it stays empty.
                sendMsgId = (string)sendRet[0]["Id"];
                //大批量数据写入clob字段
                if ((msgCloneForSend.Content ?? "").Length < (msgCloneForSend.ContentClob ?? "").Length)
                {
                    // Content holds a shortened copy. When the full text in ContentClob is longer,
                    // it is stored under the key T_WF_MESSAGESEND_ plus the id.
                    SaveMessageClob(ctx, "T_WF_MESSAGESEND_" + sendMsgId, msgCloneForSend.ContentClob);
                }
            }

            Message msgClone = this.SendInfo2Message(ctx, msgSendInfo, sendMsgId);

            List<Message> msgCloneSnds = new List<Message>();
            // Ids for all receivers are reserved in one call, and the loop uses them in receiver
            // order.
            string[] msgIds = ServiceHelper.GetService<IDBService>().GetSequenceString(lstMsgUser.Count);
            int i = 0;
            foreach (var u in lstMsgUser)
            {
                var m = msgClone.Clone() as Message;
                m.MessageId = msgIds[i];
                // Receiver ids must be numeric text, since long.Parse throws otherwise.
                m.ReceiverId = long.Parse(u.Id);
                m.ReceiversDisp = receiversStr;
                m.SendMsgId = sendMsgId;
                i++;
                msgCloneSnds.Add(m);
            }

            var saveService = ServiceHelper.GetService<Kingdee.BOS.Contracts.ISaveService>();
            // All receiver messages are saved in one call before their long-content rows are
            // written.
            saveService.Save(ctx, msgCloneSnds.Select(m => m.DataEntity).ToArray());
            foreach (var m in msgCloneSnds)
            {
                //大批量数据写入clob字段
                if ((m.Content ?? "").Length < (m.ContentClob ?? "").Length)
                {
                    SaveMessageClob(ctx, "T_WF_MESSAGE_" + m.MessageId, m.ContentClob);
                }
            }
            return true;
        }

        /// <summary>
        /// 大批量数据写入Clob表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="clobId"></param>
        /// <param name="contentClob"></param>
        internal static void SaveMessageClob(Context ctx, string clobId, string contentClob)
        {
            // Inserts one row keyed by clobId; the callers build that key from a table prefix and
            // the message id.
            string sql = "INSERT INTO T_WF_MESSAGECLOB(FCLOBID,FCONTENTCLOB)VALUES(@FCLOBID,@FCONTENTCLOB)";
            DBUtils.Execute(ctx, sql, new SqlParam("FCLOBID", KDDbType.AnsiString, clobId), new SqlParam("FCONTENTCLOB", KDDbType.String, contentClob));
        }

        private Message SendInfo2Message(Context ctx, IMessageSendInfo<IMsgUser> msgSendInfo, string sendMsgId)
        {
            // Content is cut to 1333 characters on Oracle, Kingbase and DM and to 2000 on other
            // databases, while ContentClob keeps the full text. Example: a 2500-character text on
            // another database keeps 2000 in Content, so InnerSendMessage also writes the
            // long-content row.
            Message msg = new Message(Message.MessageDynamicObjectType);
            msg.ContentClob = msgSendInfo.Content;
            msg.Content = ctx.DatabaseType == DatabaseType.Oracle || ctx.DatabaseType == DatabaseType.Kingbase || ctx.DatabaseType == DatabaseType.DM ? StringUtils.SubStr(msgSendInfo.Content, 0, 1333) : StringUtils.SubStr(msgSendInfo.Content, 0, 2000);
            msg.CreateTime = DateTime.Now;
            msg.MsgType = msgSendInfo.MsgType;
            msg.SenderId = msgSendInfo.SenderId;
            // The title keeps at most 150 characters.
            msg.Title = StringUtils.SubStr(msgSendInfo.Title, 0, 150);
            msg.SendMsgId = sendMsgId;
            msg.FFileUpdate = msgSendInfo.FFileUpdate;

            // Bill-linked sends also carry the bill key and the object type.
            if (msgSendInfo is IMessageSendWithBillInfo<IMsgUser>)
            {
                IMessageSendWithBillInfo<IMsgUser> msgWithBill = (IMessageSendWithBillInfo<IMsgUser>)msgSendInfo;
                msg.KeyValue = msgWithBill.KeyValue;
                msg.ObjectTypeId = msgWithBill.ObjectTypeId;
            }

            return msg;
        }

        private MessageSend SendInfo2MessageSend(Context ctx, IMessageSendInfo<IMsgUser> msgSendInfo)
        {
            // Same content and title rules as SendInfo2Message. In addition, every receiver is
            // added to Receivers with only its numeric id set, and each entry points back at this
            // message.
            var msg = new MessageSend(MessageSend.MessageSendType);
            msg.ContentClob = msgSendInfo.Content;
            msg.Content = ctx.DatabaseType == DatabaseType.Oracle || ctx.DatabaseType == DatabaseType.Kingbase || ctx.DatabaseType == DatabaseType.DM ? StringUtils.SubStr(msgSendInfo.Content, 0, 1333) : StringUtils.SubStr(msgSendInfo.Content, 0, 2000);
            msg.CreateTime = DateTime.Now;
            msg.MsgType = msgSendInfo.MsgType;
            msg.SenderId = msgSendInfo.SenderId;
            msg.Title = StringUtils.SubStr(msgSendInfo.Title, 0, 150);

            msg.FFileUpdate = msgSendInfo.FFileUpdate;

            foreach (IMsgUser u in msgSendInfo.Receivers)
            {
                var r = new MessageSend.ReceiverEntity(MessageSend.ReceiverEntityType);
                var user = new MsgUser(MsgUser.UserType);
                user.Id = long.Parse(u.Id);
                r.Receiver = user;
                r.MessageSend = msg;
                msg.Receivers.Add(r);

            }

            if (msgSendInfo is IMessageSendWithBillInfo<IMsgUser>)
            {
                IMessageSendWithBillInfo<IMsgUser> msgWithBill = (IMessageSendWithBillInfo<IMsgUser>)msgSendInfo;
                msg.KeyValue = msgWithBill.KeyValue;
                msg.ObjectTypeId = msgWithBill.ObjectTypeId;
            }

            return msg;
        }
        #endregion

        #region 短信配置

        public DynamicObject GetSMSSignConfig(Context ctx)
        {
            // Loads the BOS_SMSSignConfig parameter object; callers treat null as no sign
            // configured.
            Contracts.ISystemParameterService service = ServiceFactory.GetService<Contracts.ISystemParameterService>(ctx);

            DynamicObject configInfo = service.Load(ctx, 0, 0, "BOS_SMSSignConfig");
            return configInfo;
        }

        public DynamicObject GetSMSInterfaceConfig(Context ctx)
        {
            // The data center's own BOS_SMSInterfaceConfig is used when present. Only when it is
            // null is the management center's copy tried, and that copy may also be null.
            Contracts.ISystemParameterService service = ServiceFactory.GetService<Contracts.ISystemParameterService>(ctx);

            DynamicObject configInfo = service.Load(ctx, 0, 0, "BOS_SMSInterfaceConfig");
            if (configInfo != null)
            {
                return configInfo;
            }
            Contracts.ManagementCenter.IMCSysParameterService mcSys = ServiceFactory.GetService<Contracts.ManagementCenter.IMCSysParameterService>(ctx);
            configInfo = mcSys.GetSysParamter(0, 0, "BOS_SMSInterfaceConfig");
            return configInfo;
        }

        /// <summary>
        /// 根据发送信息获取需要接收信息的人员手机信息
        /// </summary>
        /// <param name="operatorInfoList"></param>
        /// <returns></returns>
        public List<PhoneInfo> GetUserMemberReceiverCollection(Context ctx, List<PhoneInfo> operatorInfoList)
        {
            // Resolves current phone numbers for the users in the requests. Non-zero ReceiverUser
            // ids are collected once each and matched against two sources joined by UNION: enabled
            // users of type '1' from T_SEC_USER, excluding one fixed id, and employee mobiles
            // reached through staff and operator entries. For each row with a non-empty phone, the
            // first input PhoneInfo with that user id gets the phone and is added to the result.
            List<PhoneInfo> resultList = new List<PhoneInfo>();

            List<long> userIds = new List<long>();
            foreach (var item in operatorInfoList)
            {
                if (item.ReceiverUser != 0 && !userIds.Contains(item.ReceiverUser))
                {
                    userIds.Add(item.ReceiverUser);
                }
            }

            var needEncryList = new UserService().SetIsNeedEncry(ctx, new List<string> { "FPHONE" });

            // The ids travel as one structured parameter; GetSqlWithCardinality builds the inner
            // select over it, sized by the distinct id count.
            string innerSql = StringUtils.GetSqlWithCardinality(userIds.Distinct().Count(), "@FENTRYID");
            var sql = string.Format(@"
					 SELECT * FROM (SELECT FUSERID,FPHONE FROM T_SEC_USER WHERE  FUSERID <> 16394  AND FFORBIDSTATUS = 'A' AND FUSERTYPE = '1'
                        UNION
                        SELECT STAFFENTRY.FENTRYID FUSERID,EMPINFO.FMOBILE FPHONE  FROM T_HR_EMPINFO EMPINFO  LEFT JOIN T_BD_STAFF STAFF ON EMPINFO.FID=STAFF.FEMPINFOID LEFT JOIN T_BD_OPERATORENTRY STAFFENTRY ON STAFF.FSTAFFID=STAFFENTRY.FSTAFFID
                        ) A
                        WHERE  EXISTS (" + innerSql + @" WHERE b.FID= FUSERID)");
            var listSqlParam = new List<SqlParam>
            {
                new SqlParam("@FENTRYID", KDDbType.Structured, userIds.Distinct().ToArray())
            };
            using (var reader = DBExtendUtils.ExecuteReader(ctx, sql, listSqlParam, needEncryList))
            {
                while (reader.Read())
                {
                    string phone = DBReaderUtils.GetString(reader, "FPHONE");
                    var userId = long.Parse(DBReaderUtils.GetString(reader, "FUSERID"));
                    if (!StringUtils.IsEmpty(phone))
                    {
                        var phoneInfo = new PhoneInfo();
                        phoneInfo = operatorInfoList.FirstOrDefault(a => a.ReceiverUser == userId);
                        if (!ObjectUtils.IsNullOrEmpty(phoneInfo))
                        {
                            // The PhoneInfo from the input list is updated in place and added to
                            // the result; no new object is created.
                            phoneInfo.Phone = phone;
                            resultList.Add(phoneInfo);
                        }
                    }
                }
                return resultList;
            }
        }

        #endregion 短信配置
    }
}
