/*
 * Checks signed sign-on requests from third-party applications, logs third-party interface
 * traffic, keeps the link between local users and external platform accounts, and reads and saves
 * the mobile light-app messaging settings. VerifySignature runs a fixed chain of checks against
 * t_sec_simplepassport and stops at the first one that fails. SaveThirdUserMap,
 * GetThirdUserMapInfo and GetUserOpenIdList share T_SEC_THIRDUSERMAP, and GetUserOpenIdList reads
 * T_SEC_XTuserMap for the XT platform. GetManagerUrl caches its answer, remote or fallback, under
 * the area cache key. SaveMobileStandardsIntegrationConfig writes the BOS_XunTongConfig parameter
 * that GetMobileStandardsIntegrationConfig reads, then switches a scheduled job on or off.
 */
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Resource;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDHttpUtility;
using Kingdee.BOS.BusinessEntity.ThirdSystem;
using Kingdee.BOS.Security;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.Enums;

namespace Kingdee.BOS.App.Core.ThirdPartySystem
{
    /// <summary>
    /// Holds no instance fields, so calls share no state; every method works only through the
    /// passed Context, the database and the cache.
    /// </summary>
    public class ThirdPartySystemService : IThirdPartySystemService
    {
        /// <summary>
        /// Runs five checks in order: the app is registered, it is not forbidden, the signature
        /// matches, the timestamp is fresh and the user exists. The first failure returns
        /// Successful false with a localized message. If all pass, it returns Successful true with
        /// an empty message.
        /// </summary>
        public ResultInfo VerifySignature(Context ctx, ThirdPartySystemInfo data)
        {
            ResultInfo result = new ResultInfo(string.Empty,true);
            string appSecret = null;
            // Replaced by FVALIDITYTIME whenever a row is found, and the method returns before the
            // time check when no row exists.
            int validityTime = 10;
            string FFORBIDSTATUS = null;
            string sqlCmd = "select FFORBIDSTATUS,FVALIDITYTIME,FAPPSECRET from t_sec_simplepassport where FAPPID=@FAPPID";
            // Only the first row for the AppId is read; AppId is sent as an AnsiString parameter.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sqlCmd, new SqlParam("@FAPPID", KDDbType.AnsiString, data.AppId)))
            {
                if (reader.Read())
                {
                    appSecret = DBReaderUtils.GetString(reader, "FAPPSECRET");
                    validityTime =DBReaderUtils.GetIntEx(reader, "FVALIDITYTIME").Value;
                    FFORBIDSTATUS = DBReaderUtils.GetString(reader, "FFORBIDSTATUS");
                }
                else
                {
                    result.Successful = false;
                    result.Message = string.Format(@"{0}", string.Format(ResManager.LoadKDString("第三方应用：{0} 未授权，请联系系统管理员！", "002005000003014", SubSystemType.BOS), data.AppId));
                    return result;
                }
            }
            // Only the status "B" rejects the app; any other value, including null, lets it
            // continue.
            if (FFORBIDSTATUS == "B")
            {
                result.Successful = false;
                result.Message = string.Format(@"{0}", string.Format(ResManager.LoadKDString("第三方应用：{0} 已被禁用，请联系系统管理员！", "002005000003015", SubSystemType.BOS), data.AppId));
                return result;
            }
            //1使用AES密文
            AESEncryptor aesEncryptor = new AESEncryptor("SimplePassport");
            // The stored secret is base64 text of AES ciphertext under the key name
            // "SimplePassport". The decrypted bytes are turned back into base64, and that base64
            // text, not the raw bytes, goes into the signature, so the caller must sign with the
            // same text.
            appSecret = aesEncryptor.Decrypt(Convert.FromBase64String(appSecret)).ToBase64();
            // The five values go to SHA1Util.GetSignature in this order, with the timestamp
            // written as a decimal string. A caller must build its signature from exactly these
            // values.
            string[] argu = new string[] { data.AppId, data.AcctID, data.Username, data.Timestamp.ToString(), appSecret };
            string signature = SHA1Util.GetSignature(argu);
            // Letter case is ignored when comparing, so a signature sent in upper or lower case is
            // both accepted.
            if (!StringUtils.EqualsIgnoreCase(signature, data.SignedData))
            {
                result.Successful = false;
                result.Message = string.Format(@"{0}", string.Format(ResManager.LoadKDString("第三方应用：{0} 验证签名失败，请联系系统管理员！", "002005000003016", SubSystemType.BOS), data.AppId));
                return result;
            }
            //验证 UnixTimestamp
            DateTime timestampBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime time = timestampBase.AddSeconds(data.Timestamp);
            var interval = DateTime.UtcNow - time;
            // The gap is measured in both directions, so future timestamps are limited too. With
            // validityTime 10, a request stamped 5 minutes ahead passes (5 < 10), while one
            // exactly 10 minutes old fails (10 >= 10). This check runs after the signature check,
            // so a stale request that is signed correctly gets the timestamp message.
            if (Math.Abs(interval.TotalMinutes) >= validityTime)
            {
                result.Successful = false;
                result.Message = string.Format(@"{0}", string.Format(ResManager.LoadKDString("时间戳验证失败，请求链接已失效，请重试！", "002005000003012", SubSystemType.BOS), data.AppId));
                return result;
            }
            //如果用户数组中存在该用户的用户名，则记为有效用户，否则退出
            var userInfo = ServiceFactory.GetUserService(ctx).GetUser(ctx, data.Username);
            if (userInfo == null)
            {
                result.Successful = false;
                result.Message = string.Format(@"{0}", string.Format(ResManager.LoadKDString("用户：{0} 不存在，请联系系统管理员！", "002005000003013", SubSystemType.BOS), data.Username));
                return result;
            }
            return result;
        }

        /// <summary>
        /// Takes one new ID from the T_BAS_THIRDAPPROVELOG sequence and inserts exactly one log
        /// row. Any exception, from the sequence or the insert, is caught and returned as
        /// Successful false with the exception text; nothing is rethrown.
        /// </summary>
        public ResultInfo WriteLog(Context ctx, ThridSysLogInfo data)
        {
            ResultInfo result = new ResultInfo(string.Empty, true);
            try
            {
                SequenceReader sequenceReader = new SequenceReader(ctx);
                int[] fids = sequenceReader.GetSequence<int>("T_BAS_THIRDAPPROVELOG", 1).ToArray();
                string sqlStr = @"insert into T_BAS_THIRDAPPROVELOG(FID,FRECEIVETIME,FSENDTIME,FINTERFACETYPE,FMSGSOURCE,FMSGSUMMARY,FMSGINFO,FRESULTINFO,FISSUCCESS)
                               values(@FID,@FRECEIVETIME,@FSENDTIME,@FINTERFACETYPE,@FMSGSOURCE,@FMSGSUMMARY,@FMSGINFO,@FRESULTINFO,@FISSUCCESS)";
                var dataPar = new List<SqlParam>();
                dataPar.Add(new SqlParam("@FID", KDDbType.Int32, fids[0]));
                dataPar.Add(new SqlParam("@FRECEIVETIME", KDDbType.DateTime, data.ReceiveTime));
                dataPar.Add(new SqlParam("@FSENDTIME", KDDbType.DateTime, data.SendTime));
                dataPar.Add(new SqlParam("@FINTERFACETYPE", KDDbType.Int16, data.InterfaceType));
                dataPar.Add(new SqlParam("@FMSGSOURCE", KDDbType.String, data.MsgSource));
                dataPar.Add(new SqlParam("@FMSGSUMMARY", KDDbType.String, data.MsgSummary));
                dataPar.Add(new SqlParam("@FMSGINFO", KDDbType.String, data.MsgInfo));
                dataPar.Add(new SqlParam("@FRESULTINFO", KDDbType.String, data.ResultInfo));
                // The success flag is stored as the string "1" or "0", not as a boolean column
                // value.
                dataPar.Add(new SqlParam("@FISSUCCESS", KDDbType.String, data.Issuccess ? "1" : "0"));
                DBUtils.Execute(ctx, sqlStr, dataPar);
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Passes the request straight to ThirdSystemUtil.GetThirdUserInfo; ctx is not passed on.
        /// </summary>
        public Kingdee.BOS.BusinessEntity.YunZhiJia.XTResultData<ThirdSysUserInfo> GetThirdUserInfo(Context ctx, ThirdSysUserRequest param)
        {
            return Kingdee.BOS.Core.Util.ThirdSystemUtil.GetThirdUserInfo(param);
        }

        /// <summary>
        ///  根据参数查询第三方映射用户信息
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns>返回第三方映射用户信息</returns>
        public ResultInfo<List<ThirdSysUserInfo>> GetThirdUserMapInfo(Context ctx, ThirdSysUserInfo userInfo)
        {
            // Result stays null unless the query completes. Both the input-check failure and the
            // exception path return a null Result.
            var result = new ResultInfo<List<ThirdSysUserInfo>>(string.Empty, null, true);
            var userMapInfoList = new List<ThirdSysUserInfo>();
            ThirdSysUserInfo user = null;
            // Rejects a null userInfo, or a blank eid or userId as judged by ObjectUtils, before
            // any database access.
            if (userInfo == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(userInfo.eid) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(userInfo.userId))
            {
                result.Successful = false;
                result.Message = ResManager.LoadKDString("请传入正确的用户信息！", "002002030033918", SubSystemType.BOS); 
                return result;
            }
            try
            {
                // The query matches on eid, openId and entry role together, so the same openId
                // under another eid or role is not returned.
                string sqlStr = @"SELECT FUSERID, FID,FEID,FOPENID,FUSERNAMECN,FUSERNAMEEN,FUSEREMAIL,FMOBILENUMBER,FDEPTCODE,FUNITID,FGENDER ,FCREATEDATE,FMODIFYDATE,FAVATAR,FQRCODE,FENTRYROLE,FFORBIDSTATUS FROM T_SEC_THIRDUSERMAP 
                     where FEID=@FEID and FOPENID=@FOPENID and FENTRYROLE=@FENTRYROLE";
                var dataPar = new List<SqlParam>();
                dataPar.Add(new SqlParam("@FEID", KDDbType.String, userInfo.eid));
                dataPar.Add(new SqlParam("@FOPENID", KDDbType.String, userInfo.openId));
                dataPar.Add(new SqlParam("@FENTRYROLE", KDDbType.String, userInfo.entryrole));
                // Each matching row becomes a new ThirdSysUserInfo. No match gives an empty list
                // with Successful true.
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sqlStr, dataPar))
                {
                    while (reader.Read())
                    {
                        user = new ThirdSysUserInfo();
                        // Reads ordinal 0 as Int32, so FUSERID must stay the first column of the
                        // SELECT above.
                        user.userId = reader.GetInt32(0);
                        user.qr_code = DBReaderUtils.GetString(reader, "FQRCODE");
                        user.avatar = DBReaderUtils.GetString(reader, "FAVATAR");
                        user.unitId = DBReaderUtils.GetString(reader, "FUNITID");
                        user.gender = DBReaderUtils.GetString(reader, "FGENDER");
                        user.deptCode = DBReaderUtils.GetString(reader, "FDEPTCODE");
                        user.userEmail = DBReaderUtils.GetString(reader, "FUSEREMAIL");
                        user.mobileNumber = DBReaderUtils.GetString(reader, "FMOBILENUMBER");
                        user.userNameCn = DBReaderUtils.GetString(reader, "FUSERNAMECN");
                        user.userNameEn = DBReaderUtils.GetString(reader, "FUSERNAMEEN");
                        user.eid = DBReaderUtils.GetString(reader, "FEID");
                        user.openId = DBReaderUtils.GetString(reader, "FOPENID");
                        user.entryrole = DBReaderUtils.GetString(reader, "FENTRYROLE");
                        user.Status = DBReaderUtils.GetString(reader, "FFORBIDSTATUS");
                        userMapInfoList.Add(user);
                    }
                    reader.Close();
                }
            result.Successful = true;
            result.Result = userMapInfoList;
            }
            catch(Exception ex)
            {
                // The exception text is placed inside the localized failure message instead of
                // being thrown.
                result.Successful = false;
                var message = String.Format(ResManager.LoadKDString("获取第三方集成用户失败，失败原因：{0}", "002002030033919", SubSystemType.BOS), ex.Message);
                result.Message = message;
            }
            return result;  
        }

        /// <summary>
        /// Validates the input, gathers every conflict with existing mappings, and inserts one
        /// T_SEC_THIRDUSERMAP row only when there are no conflicts. Any exception is logged and
        /// returned as a failed result.
        /// </summary>
        public ResultInfo SaveThirdUserMap(Context ctx, ThirdSysUserInfo userInfo)
        {
            ResultInfo result = new ResultInfo(string.Empty, true);
            try
            {
                long userId = userInfo.userId;
                //验证保存的数据是否合法
                List<string> messageList = new List<string>();
                // A zero userId, the default for long, fails at once, before any query.
                if (userId == default(long))
                {
                    result.Successful = false;
                    result.Message = string.Format(@"{0}", ResManager.LoadKDString("传入的星空用户不能为空！", "002002030033932", SubSystemType.BOS));
                    return result;
                }
                // Finds mappings under the same entry role and eid that belong either to the same
                // local user or to the same openId. The inner join with T_SEC_USER skips mapping
                // rows whose FUSERID has no user row.
                string strSql = @"SELECT MAP.FUSERNAMECN,MAP.FUSERNAMEEN,USR.FNAME FROM T_SEC_THIRDUSERMAP MAP INNER JOIN  T_SEC_USER USR ON MAP.FUSERID=USR.FUSERID where MAP.FENTRYROLE=@FENTRYROLE AND  FEID=@FEID AND ( USR.FUSERID=@FUSERID OR FOPENID=@FOPENID)";
                var dataPar = new List<SqlParam>();
                dataPar.Add(new SqlParam("@FEID", KDDbType.String, userInfo.eid));
                dataPar.Add(new SqlParam("@FOPENID", KDDbType.String, userInfo.openId));
                dataPar.Add(new SqlParam("@FUSERID", KDDbType.String, userId));
                dataPar.Add(new SqlParam("@FENTRYROLE", KDDbType.String, userInfo.entryrole));
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql, dataPar))
                {
                    while (reader.Read())
                    {
                        string userName = DBReaderUtils.GetString(reader, "FNAME");
                        string userNameEn = DBReaderUtils.GetString(reader, "FUSERNAMEEN");
                        string fusernamecn = DBReaderUtils.GetString(reader, "FUSERNAMECN");
                        // One message per conflicting row. It names the external user by the
                        // Chinese name, or by the English name when the Chinese name is blank.
                        var message = String.Format(ResManager.LoadKDString("已存在星空用户【{0}】与第三方产品用户【{1}】的映射关系，无法添加映射！", "002002030033920", SubSystemType.BOS), userName, ObjectUtils.IsNullOrEmptyOrWhiteSpace(fusernamecn) ? userNameEn : fusernamecn);
                        messageList.Add(message);
                    }
                }
                //星空用户只能同时绑定一个账户
                {
                    // Counts every mapping row of the current session user (ctx.UserId) across all
                    // eids and entry roles. Any count above zero adds a blocking message.
                    string checkSql = "SELECT COUNT(FUSERID) FROM T_SEC_THIRDUSERMAP WHERE FUSERID = @FUSERID";
                    if (DBUtils.ExecuteScalar<int>(ctx, checkSql, 0,
                        new SqlParam("@FUSERID", KDDbType.String, ctx.UserId)) > 0)
                    {
                        messageList.Add(ResManager.LoadKDString("当前输入金蝶云用户已绑定，不能重复绑定，请登录自己的金蝶云用户。", "00215538030031716", SubSystemType.BOS));
                    }
                }
                // All collected messages are joined with newlines, so the caller sees every
                // conflict at once, and nothing is inserted.
                if (messageList.Count > 0)
                {
                    result.Successful = false;
                    result.Message = ListUtils.JoinEx(messageList, Environment.NewLine, false);
                    return result;
                }
                // Takes one new ID from the T_SEC_THIRDUSERMAP sequence through the DB service.
                var fIDs = ServiceFactory.GetDBService(ctx).GetSequenceInt32(ctx, "T_SEC_THIRDUSERMAP", 1);
                string sqlStr = @"INSERT INTO T_SEC_THIRDUSERMAP (FID,FEID,FOPENID,FUSERNAMECN,FUSERNAMEEN,FUSEREMAIL,FMOBILENUMBER,FDEPTCODE,FUNITID,FGENDER ,FUSERID,FCREATEDATE,FMODIFYDATE,FAVATAR,FQRCODE,FENTRYROLE,FFORBIDSTATUS) 
                                                values(@FID,@FEID,@FOPENID,@FUSERNAMECN,@FUSERNAMEEN,@FUSEREMAIL,@FMOBILENUMBER,@FDEPTCODE,@FUNITID,@FGENDER ,@FUSERID,@FCREATEDATE,@FMODIFYDATE,@FAVATAR,@FQRCODE,@FENTRYROLE,@FFORBIDSTATUS)";
                dataPar = new List<SqlParam>();
                dataPar.Add(new SqlParam("@FID", KDDbType.AnsiString, fIDs[0]));
                dataPar.Add(new SqlParam("@FEID", KDDbType.String, userInfo.eid));
                dataPar.Add(new SqlParam("@FOPENID", KDDbType.AnsiString, userInfo.openId));
                dataPar.Add(new SqlParam("@FUSERNAMECN", KDDbType.String, userInfo.userNameCn));
                dataPar.Add(new SqlParam("@FUSERNAMEEN", KDDbType.AnsiString, userInfo.userNameEn));
                dataPar.Add(new SqlParam("@FUSEREMAIL", KDDbType.String, userInfo.userEmail));
                dataPar.Add(new SqlParam("@FMOBILENUMBER", KDDbType.String, userInfo.mobileNumber));
                dataPar.Add(new SqlParam("@FDEPTCODE", KDDbType.String, userInfo.deptCode));
                dataPar.Add(new SqlParam("@FUNITID", KDDbType.String, userInfo.unitId));
                dataPar.Add(new SqlParam("@FGENDER", KDDbType.String, userInfo.gender));
                dataPar.Add(new SqlParam("@FUSERID", KDDbType.Int64, userInfo.userId));
                // Creation and modification times are both set to the server's local time at
                // insert, each read separately.
                dataPar.Add(new SqlParam("@FCREATEDATE", KDDbType.DateTime, DateTime.Now));
                dataPar.Add(new SqlParam("@FMODIFYDATE", KDDbType.DateTime, DateTime.Now));
                dataPar.Add(new SqlParam("@FAVATAR", KDDbType.String, userInfo.avatar));
                dataPar.Add(new SqlParam("@FQRCODE", KDDbType.String, userInfo.qr_code));
                dataPar.Add(new SqlParam("@FENTRYROLE", KDDbType.String, userInfo.entryrole));
                // A blank Status is stored as "A"; any other value is stored unchanged.
                dataPar.Add(new SqlParam("@FFORBIDSTATUS", KDDbType.String, ObjectUtils.IsNullOrEmptyOrWhiteSpace(userInfo.Status) ? "A" : userInfo.Status));
                DBUtils.Execute(ctx, sqlStr, dataPar);
                return result;
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;
                // Logs the failure before returning it, unlike WriteLog, which only returns it.
                Logger.Error("BOS SaveThirdUserMap",ex.Message,ex);
                return result;
            }
        }

        /// <summary>
        /// 获取管理后台访问链接--来源ding和wx
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public MobileManagerUrl GetManagerUrl(Context ctx)
        {
            // Both SetCache calls below use the same area cache key, the class full name with
            // "_GetManagerUrl" added, and "MobileManagerUrl". All three must stay the same in all
            // three places or the cache is never hit.
            var res = CacheUtil.GetCache(ctx.GetAreaCacheKey(), this.GetType().FullName + "_GetManagerUrl", "MobileManagerUrl") as MobileManagerUrl;
            if (res != null) //如果已缓存，直接返回地址
            {
                return res;
            }
            var host = KDConfiguration.Current.MCloudOpenAPI;
            // Adds a trailing slash when missing, so "host" and "host/" give the same request URL.
            host = host.EndsWith("/") ? host : host + "/";
            // Builds {host}{LightAppManagerAPI}/kd/getManagerUrl followed by the client_id and
            // client_secret query parameters.
            string url = string.Format("{0}{1}/kd/{2}?client_id={3}&client_secret={4}", host,
                            KDConfiguration.Current.LightAppManagerAPI, "getManagerUrl",
                            "YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET");
            try
            {
                // Gets the response with a timeout argument of 3000. If this fails, the error log
                // below keeps only the part of the URL before '?', so the query parameters are not
                // written to the log.
                var jsonStr = RequestUtility.HttpGet(url, 3000);
                var rData = KDObjectConverter.DeserializeObject<ThirdSysResultData<MobileManagerUrl>>(jsonStr);
                // Caches and returns the remote value only when the response reports success and
                // carries data. Otherwise control falls through to the fallback.
                if (rData.success && rData.data != null)
                {
                    CacheUtil.SetCache(ctx.GetAreaCacheKey(), this.GetType().FullName + "_GetManagerUrl", "MobileManagerUrl", rData.data);
                    return rData.data;
                }
            }
            catch (Exception ex)
            { Logger.Error("ThirdPartySystemService.GetManagerUrl", url.Split('?')[0] + "\r\n" + ex.Message, ex); }
            //获取平台访问URL默认值
            MobileManagerUrl defaultData = GetDefaultManagerUrl();
            // The fallback is cached too, so a failed remote call is not tried again while that
            // cache entry remains.
            CacheUtil.SetCache(ctx.GetAreaCacheKey(), this.GetType().FullName + "_GetManagerUrl", "MobileManagerUrl", defaultData);
            return defaultData;
        }
        /// <summary>
        /// 获取平台访问URL默认值
        /// </summary>
        /// <returns></returns>
        private MobileManagerUrl GetDefaultManagerUrl()
        {
            // Builds a new fallback object on every call, with one platform message-port entry for
            // the platform type C_WW.
            return new MobileManagerUrl
            {
                HostUrl = "https://portal.example/",
                AppPortUrl = "https://portal.example/mobile/index.html",
                MsgPortUrl = "https://portal.example/mobile/index.html",
                WebPortUrl = "https://portal.example/mobile/webport.html",
                MsgPortUrlList = new List<MsgPortUrl>()
                {
                    new MsgPortUrl { PlatformType = "C_WW", PlatMsgPortUrl = "https://mobile.example/mobile/index.html"},
                }
            };
        }

        /// <summary>
        /// 返回当前用户在指定平台绑定的OpenId
        /// </summary>
        /// <param name="ctx"></param>
        public List<string> GetUserOpenIdList(Context ctx, BOSEnums.ThirdPlatformType platformType)
        {
            // Errors are logged and an empty or partly filled list is returned, so a caller cannot
            // tell a failure from a user with no binding.
            var openIdList = new List<string>();
            try
            {
                string strSql = string.Empty;
                // XT bindings come from a separate table and are returned as bare openIds.
                if (platformType == BOSEnums.ThirdPlatformType.XT)
                {
                    strSql = @"SELECT FOPENID FROM T_SEC_XTuserMap WHERE FUSERID = @FUSERID";
                    var parms = new List<SqlParam>();
                    parms.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
                    using (var reader = DBUtils.ExecuteReader(ctx, strSql, parms))
                    {
                        while (reader.Read())
                        {
                            openIdList.Add(DBReaderUtils.GetString(reader, "FOPENID"));
                        }
                        reader.Close();
                    }
                }
                else
                {
                    // Other platforms use the enum member name as the entry role, through
                    // Convert.ToString. Each item is "{eid}_{openId}"; for example, eid "100" and
                    // openId "u1" give "100_u1".
                    strSql = @"SELECT FEID,FOPENID FROM T_SEC_ThirdUserMap WHERE FUSERID = @FUSERID AND FENTRYROLE = @FENTRYROLE";
                    var parms = new List<SqlParam>();
                    parms.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
                    parms.Add(new SqlParam("@FENTRYROLE", KDDbType.String, Convert.ToString(platformType)));
                    using (var reader = DBUtils.ExecuteReader(ctx, strSql, parms))
                    {
                        while (reader.Read())
                        {
                            openIdList.Add(String.Format("{0}_{1}", DBReaderUtils.GetString(reader, "FEID"), DBReaderUtils.GetString(reader, "FOPENID")));
                        }
                        reader.Close();
                    }
                }
                return openIdList;
            }
            catch (Exception ex)
            {
                Logger.Error("GetUserOpenIdList error:", ex.Message, ex);
                return openIdList;
            }
        }

        /// <summary>
        /// 获取单据轻应用推送参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns>移动平台各类配置</returns>
        public MobileStandardsIntegrationConfig GetMobileStandardsIntegrationConfig(Context ctx)
        {
            // When the parameter object cannot be loaded, the new config is returned without any
            // property set here.
            var config = new MobileStandardsIntegrationConfig();
            // Loads the BOS_XunTongConfig system parameter object; the zeros and false are passed
            // as they stand.
            var dynamicObject = ServiceFactory.GetSystemParameterService(ctx).Load(ctx, 0, 0, "BOS_XunTongConfig", 0, false);
            if (dynamicObject != null)
            {
                // Defaults to true. A stored value, when present, replaces it: only "1" gives
                // true, and any other non-empty value such as "0" gives false.
                config.SendLightAppMsg = true;//是否推送
                var sendLightAppMsg = GetDynamicObjectValue(dynamicObject, "FSelSendLightAppMsg");
                if (!StringUtils.IsEmpty(sendLightAppMsg))
                {
                    config.SendLightAppMsg = sendLightAppMsg == "1";
                }
                // Uses the same rule as the send flag: true by default, overridden by a stored
                // non-empty value.
                config.ResendLightAppMsg = true;//是否催办
                var resendLightAppMsg = GetDynamicObjectValue(dynamicObject, "FResendLightAppMsg");
                if (!StringUtils.IsEmpty(resendLightAppMsg))
                {
                    config.ResendLightAppMsg = resendLightAppMsg == "1";
                }
                // Defaults to 7 and is replaced only by a positive stored value. A stored 0 or -2
                // keeps 7, while a stored 3 gives 3.
                config.ResendLightAppMsgTimeLimit = 7;//催办时间间隔
                if (dynamicObject.DynamicObjectType.Properties.Contains("FLightAppMsgResendTimeLimit")
                    && ObjectUtils.Object2Int(dynamicObject["FLightAppMsgResendTimeLimit"]) > 0)
                {
                    config.ResendLightAppMsgTimeLimit = ObjectUtils.Object2Int(dynamicObject["FLightAppMsgResendTimeLimit"]);
                }
                // Read by key with no Contains check, unlike the other three settings.
                config.TaskNotSendNotifyMsg = ObjectUtils.Object2Bool(dynamicObject["TaskNotSendNotifyMsg"]);//任务到期时不发送通知
            }

            return config;
        }

        /// <summary>
        /// 获取一个动态属性对应的值。
        /// </summary>
        /// <param name="dynamicObject">包含指定名称的属性的动态数据。</param>
        /// <param name="name">属性名。</param>
        /// <returns></returns>
        private string GetDynamicObjectValue(Kingdee.BOS.Orm.DataEntity.DynamicObject dynamicObject, string name)
        {
            // Returns an empty string when the property is missing or null. The caller's IsEmpty
            // check treats that as "keep the default".
            string val = string.Empty;
            if (dynamicObject.DynamicObjectType.Properties.Contains(name) && dynamicObject[name] != null)
            {
                val = Convert.ToString(dynamicObject[name]);
            }

            return val;
        }

        /// <summary>
        /// 保存轻应用推送配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public ResultInfo SaveMobileStandardsIntegrationConfig(Context ctx, MobileStandardsIntegrationConfig config)
        {
            // Loads the form metadata for its BusinessInfo, writes four settings onto the
            // parameter object and saves it. On success it also updates the message-push schedule.
            // Every exception becomes a logged failed result.
            ResultInfo result = new ResultInfo();
            result.Successful = true;
            try
            {
                var meta = ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BOS_XunTongConfig", true) as Kingdee.BOS.Core.Metadata.FormMetadata;
                var bizInfo = meta.BusinessInfo;
                var systemParameterService = ServiceFactory.GetService<ISystemParameterService>(ctx);
                var dynamicObject = systemParameterService.Load(ctx, 0L, 0L, "BOS_XunTongConfig", 0L, true);
                if (dynamicObject == null)
                {
                    // Thrown on purpose and caught below, so a missing parameter returns a failed
                    // result with this message.
                    throw new KDUserFriendlyException("未找到移动平台系统参数（BOS_XunTongConfig）。");
                }

                // Flags are written as "1" or "0" strings, the same form
                // GetMobileStandardsIntegrationConfig reads back.
                dynamicObject["FSelSendLightAppMsg"] = config.SendLightAppMsg ? "1" : "0";
                dynamicObject["FResendLightAppMsg"] = config.ResendLightAppMsg ? "1" : "0";
                dynamicObject["FLightAppMsgResendTimeLimit"] = config.ResendLightAppMsgTimeLimit;
                dynamicObject["TaskNotSendNotifyMsg"] = config.TaskNotSendNotifyMsg;

                var operationResult = systemParameterService.Save(ctx, bizInfo, dynamicObject);//保存操作
                // On validation failure, each error message goes on its own line in the result
                // message, and the schedule is left unchanged.
                if (!operationResult.IsSuccess)
                {
                    var str = new StringBuilder();
                    foreach (var validationError in operationResult.ValidationErrors)
                    {
                        str.AppendLine(validationError.Message);
                    }

                    var strValue = str.ToString();
                    result.Successful = false;
                    result.Message = strValue;
                }
                else
                {
                    //更新相关作业中“单据推送至轻应用提醒”的状态
                    bool isSendMsg = ServiceFactory.GetYunZhiJiaService(ctx).GetYunZhiJiaInfo(ctx).IsSendMsg;
                    // The schedule update runs only after a successful save and is given the saved
                    // send flag along with the separate IsSendMsg flag.
                    SetSendMsgScheduleService(ctx, config.SendLightAppMsg, isSendMsg);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Kingdee.BOS.Mobile.App.Core.MobileService.SaveLightAppConfig", ex.Message, ex);
                result.Successful = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 更新相关作业中“单据推送至轻应用提醒”的状态
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="isLightAppSendMsg">轻应用消息发送</param>
        /// <param name="isYunZhiJiaSendMsg">云之家消息发送</param>
        private void SetSendMsgScheduleService(Context ctx, bool isLightAppSendMsg, bool isYunZhiJiaSendMsg)
        {
            try
            {
                // The job is enabled when either flag is true and disabled only when both are
                // false.
                bool isAccess = isLightAppSendMsg ? true : isYunZhiJiaSendMsg ? true : false;

                string strSql = string.Format("UPDATE T_BAS_SCHEDULEINFO SET FSTATUS=@FSTATUS WHERE FSCHEDULETYPEID=@FSCHEDULETYPEID;");
                List<SqlParam> parammeters = new List<SqlParam>();
                // Enabled maps to status '0' and disabled to '1'; the value is passed as a char.
                parammeters.Add(new SqlParam("@FSTATUS", KDDbType.AnsiString, isAccess ? '0' : '1'));
                // Every schedule row with this fixed schedule type ID is updated.
                parammeters.Add(new SqlParam("@FSCHEDULETYPEID", KDDbType.String, "5960ab56a84b83"));
                DBUtils.Execute(ctx, strSql, parammeters);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller's save still reports success even when
                // this update fails.
                Logger.Error("BOS ThirdPartySystemService.SetSendMsgScheduleService error:", ex.Message, ex);
            }
        }
    }
}
