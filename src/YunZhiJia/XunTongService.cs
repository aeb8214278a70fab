/*
 * Synchronises local users with their YunZhiJia accounts by phone number as a scheduled job. Run
 * loads all users and, when the configuration flag is on, passes them to UpdateYunZhiJiaUserMap.
 * That method reads the YunZhiJia settings and picks token-based or key-file access. It queries
 * YunZhiJia persons in batches by phone, then rewrites the user map for every local user whose
 * phone matched. Other private helpers compare licence registration data and a management-site
 * timestamp to refresh stored passport ids and user information; verbose diagnostics are written
 * throughout only when IsStartWriteDebugLog is set.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Util;
using Kingdee.XT.Open;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.Lic;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.XT.Open.Model;
using Kingdee.XT.Open.Result;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Core.YunZhiJia;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.YunZhiJia
{
    public class XunTongService : IScheduleService
    {
        /// <summary>
        /// 获取云之家配置信息
        /// 更新用户云之家信息
        /// </summary>
        public void Run(Context ctx, BOS.Core.Schedule schedule)
        {
            // The user list is loaded before the configuration flag is checked, so it is fetched
            // even when no update follows.
            List<UserMapInfo> persons = ServiceFactory.GetUserService(ctx).GetAllUsers(ctx);
            if (KDConfiguration.Current.IsUpdateYZJInfo)
            {
                UpdateYunZhiJiaUserMap(ctx, persons);
            }
        }

        /// <summary>
        /// 更新云之家配置信息
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="persons">当前启用用户信息</param>
        public ResultInfo UpdateYunZhiJiaUserMap(Context ctx, List<UserMapInfo> persons)
        {
            // Starts as failed and is set to successful only after the try block completes, so any
            // exception leaves it false.
            ResultInfo result = new ResultInfo(string.Empty, false);
            string jsonString = string.Empty;
            YunZhiJiaInfo yunzhijiaInfo = null;
            // The same log object is written once now with the generic description and again at
            // the end, after Description has been replaced by either the success text or the
            // exception message.
            LogObject log = new LogObject()
            {
                Description = ResManager.LoadKDString("修改云之家配置信息", "002002030032175", SubSystemType.BOS, new object[0]),
                Environment = OperatingEnvironment.Service,
                ObjectTypeId = "BOS_XunTongSetting",
                SubSystemId = "YDSZ",
                OperateName = ResManager.LoadKDString("修改云之家配置信息", "002002030032175", SubSystemType.BOS, new object[0])

            };
            //记录消息日志
            ServiceFactory.GetLogService(ctx).WriteLog(ctx, log);
            try
            {
                // The condition below lets public accounts through, plus private accounts on the
                // ent version; a private account on any other version skips the whole sync but
                // still reports success.
                yunzhijiaInfo = ServiceFactory.GetYunZhiJiaService(ctx).GetYunZhiJiaInfo(ctx);
                //是否企业版本，账号是否是专属版
                if (!yunzhijiaInfo.IsPrivate
                    || yunzhijiaInfo.YZJVersion == YZJVersion.ent && yunzhijiaInfo.IsPrivate)
                {
                    jsonString += "yunzhijiaInfo  Is not Private  \r\n";
                    // Users without a phone are dropped from persons itself, so the later map
                    // update only considers users that have a phone; the phone array is
                    // de-duplicated before querying.
                    persons = persons.Where(a => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(a.Phone)).ToList();
                    string[] phoneArray = persons.Select(p => p.Phone).Distinct().ToArray();
                    List<PersonInfo> people = new List<PersonInfo>();
                    // Either a read-only or a read-write key is enough to choose the token path;
                    // only when both are blank does it fall back to the key file, which requires
                    // IsConfig.
                    if (yunzhijiaInfo != null && yunzhijiaInfo.KeyInfo != null
                        && (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(yunzhijiaInfo.KeyInfo.ReadOnly) || !ObjectUtils.IsNullOrEmptyOrWhiteSpace(yunzhijiaInfo.KeyInfo.ReadAndWrite)))
                    {
                        people = GetAllPersonByNewKey(ctx, yunzhijiaInfo, phoneArray);
                    }
                    else
                    {
                        if (yunzhijiaInfo.IsConfig)
                        {
                            people = GetAllPersonByOldKey(ctx, yunzhijiaInfo, phoneArray);
                        }
                        else
                        {
                            result.Successful = false;
                            result.Message = "Cannot Get The YunZhiJiaConfig";
                            // Returning here bypasses both the debug output and the final log
                            // write.
                            return result;
                        }
                    }
                    // Runs only after the person lookup succeeds; an exception from the lookup
                    // goes to the catch and leaves the map unchanged.
                    UpdatXunTongMap(ctx, persons, people);
                    log.Description = ResManager.LoadKDString("修改云之家配置信息成功", "002002030032146", SubSystemType.BOS, new object[0]);
                }
                result.Successful = true;
            }
            catch (Exception ex)
            {
                log.Description = ex.Message;
                Log.Logger.Error("BOS Run XunTongServcie", ex.Message, ex);
                result.Successful = false;
                result.Message = ex.Message;
            }
            // Debug output failures are caught separately so they cannot change the already
            // decided result.
            if (KDConfiguration.Current.IsStartWriteDebugLog)
            {
                try
                {
                    Log.Logger.Info("BOS UpdateXunTongService", jsonString);
                    // Only four identifying fields are serialised rather than the whole settings
                    // object, and null is logged when the settings were never loaded.
                    Log.Logger.Info("BOS UpdateXunTongService YunZhiJiaInfo", BOS.JSON.KDObjectConverter.SerializeObject(yunzhijiaInfo == null ? null : new { yunzhijiaInfo.EID, yunzhijiaInfo.IsPrivate, yunzhijiaInfo.YZJVersion, yunzhijiaInfo.IsConfig }));
                }
                catch (Exception ex)
                {
                    Log.Logger.Info("BOS UpdateXunTongService Error", ex.Message);
                }
            }
            //记录消息日志
            ServiceFactory.GetLogService(ctx).WriteLog(ctx, log);
            return result;
        }

        /// <summary>
        /// 获取授权信息
        /// </summary>
        /// <param name="ctx">Context</param>
        /// <returns>LicenseType</returns>
        private ResultInfo<LicenseTypeInfo> GetLicenseType(Context ctx)
        {
            try
            {
                // The proxy's host is taken from the licence management site setting before the
                // call; any exception is logged and turned into a null result, so callers must
                // check for null.
                LicenseServiceProxy service = new LicenseServiceProxy();
                service.HostURL = KDConfiguration.Current.LicManagementSiteUrl;
                ResultInfo<LicenseTypeInfo> result = service.GetLicenseType(ctx.TenantId);

                return result;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("XunTongService.GetLicense", ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Tries a read-write group token first and falls back to a read-only one; if neither token
        /// request succeeds, an empty list is returned and the map update then finds no matches.
        /// </summary>
        private List<PersonInfo> GetAllPersonByNewKey(Context ctx, YunZhiJiaInfo yunzhijiaInfo, string[] phoneArray)
        {
            List<PersonInfo> people = new List<PersonInfo>();
            ReportResult<Token> reportToke = ServiceFactory.GetYunZhiJiaAccessService(ctx).GetGroupAccessToken(ctx, SecretType.READANDWRITE);
            if (reportToke.success)
            {
                OpenAccessHelper personAccess = new OpenYunZhiJiaHelper(yunzhijiaInfo.EID,
                    reportToke.data.accessToken, KDConfiguration.Current.YunZhiJiaPathUrl);
                people = GetYunZhiJiaPerson(personAccess, phoneArray);
            }
            else
            {
                reportToke = ServiceFactory.GetYunZhiJiaAccessService(ctx).GetGroupAccessToken(ctx, SecretType.READONLY);
                if (reportToke.success)
                {
                    OpenAccessHelper personAccess = new OpenYunZhiJiaHelper(yunzhijiaInfo.EID,
                        reportToke.data.accessToken, KDConfiguration.Current.YunZhiJiaPathUrl);
                    people = GetYunZhiJiaPerson(personAccess, phoneArray);
                }
            }

            if (KDConfiguration.Current.IsStartWriteDebugLog)
            {
                try
                {
                    Log.Logger.Info("BOS GetAllPersonByNewKey", BOS.JSON.KDObjectConverter.SerializeObject(people));
                }
                catch (Exception ex)
                {
                    Log.Logger.Info("BOS GetAllPersonByNewKey Error", ex.Message);
                }
            }

            return people;
        }

        private List<PersonInfo> GetAllPersonByOldKey(Context ctx, YunZhiJiaInfo yunzhijiaInfo, string[] phoneArray)
        {
            // The legacy path authenticates with the enterprise id and a key file path instead of
            // a token.
            OpenAccessHelper peserve = new OpenAccessHelper(yunzhijiaInfo.EID, yunzhijiaInfo.KeyFilePath, KDConfiguration.Current.YunZhiJiaPathUrl);
            List<PersonInfo> people = GetYunZhiJiaPerson(peserve, phoneArray);
            return people;
        }

        /// <summary>
        /// 获取云之家人员信息
        /// </summary>
        /// <returns></returns>
        private List<PersonInfo> GetYunZhiJiaPerson(OpenAccessHelper accessHelper, string[] phoneArray)
        {
            List<PersonInfo> peopleList = new List<PersonInfo>();
            try
            {
                PersonResult person = null;
                // Phones are sent at most 1000 per request. With 2500 phones, numberOfTimes is 2,
                // giving requests for indexes 0–999 and 1000–1999, and the remainder 500 covers
                // 2000–2499.
                int onceNumber = 1000;
                // Exactly 1000 phones still use the single-request branch below.
                if (phoneArray.Count() > onceNumber)
                {
                    //多次查
                    int numberOfTimes = phoneArray.Count() / onceNumber;
                    for (int time = 0; time < numberOfTimes; time++)
                    {
                        int step = time * onceNumber;
                        // Each full batch copies its slice into a fresh array of exactly
                        // onceNumber entries.
                        string[] arrayTruple = new string[onceNumber];
                        for (int index = 0; index < onceNumber; index++)
                        {
                            arrayTruple[index] = phoneArray[step + index];
                        }

                        person = accessHelper.GetPerson(0, arrayTruple);
                        if (person.success)
                        {
                            peopleList.AddRange(person.data);
                        }
                        else
                        {
                            // In the batched path a failed batch is only logged and skipped, so
                            // the result can be partial; the single-request path below throws
                            // instead.
                            Log.Logger.Info("BOS", "GetYunZhiJiaPerson error" + person.error);
                        }
                    }

                    // The leftover phones after the full batches are sent as one final request.
                    int numberOfMod = phoneArray.Count() % onceNumber;
                    string[] arrayTruples = new string[numberOfMod];
                    for (int i = 0; i < numberOfMod; i++)
                    {
                        arrayTruples[i] = phoneArray[onceNumber * numberOfTimes + i];
                    }
                    person = accessHelper.GetPerson(0, arrayTruples);
                    if (person.success)
                    {
                        peopleList.AddRange(person.data);
                    }
                    else
                    {
                        Log.Logger.Info("BOS", "GetYunZhiJiaPerson error" + person.error);
                    }
                }
                else
                {
                    person = accessHelper.GetPerson(0, phoneArray);
                    if (!person.success)
                    {
                        Log.Logger.Info("BOS", "GetYunZhiJiaPerson error" + person.error);
                        // The thrown error is caught by the outer handler, logged again and
                        // rethrown to the caller.
                        throw new Exception(person.error);
                    }
                    else
                    {
                        peopleList.AddRange(person.data);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Info("BOS", "GetYunZhiJiaPerson error" + ex.Message);
                throw ex;
            }
            if (KDConfiguration.Current.IsStartWriteDebugLog)
            {
                try
                {
                    Log.Logger.Info("BOS GetYunZhiJiaPerson", BOS.JSON.KDObjectConverter.SerializeObject(peopleList));
                }
                catch (Exception ex)
                {
                    Log.Logger.Info("BOS GetYunZhiJiaPerson Error", ex.Message);
                }
            }
            // Keeps the first returned entry per phone, so the later SingleOrDefault lookup by
            // phone finds at most one match.
            return peopleList.DistinctBy(a => a.phone).ToList();
        }

        /// <summary>
        /// 更新云之家人员映射表
        /// </summary>
        /// <param name="ctx">当前Context</param>
        /// <param name="personList">OA用户表</param>
        /// <param name="yunzhijiaPerson">云之家用户表</param>
        private void UpdatXunTongMap(Context ctx, List<UserMapInfo> personList, List<PersonInfo> yunzhijiaPerson)
        {
            List<UserMapInfo> xuntongmap = new List<UserMapInfo>();
            // Local users whose phone has no YunZhiJia match produce no entry, so the map only
            // receives matched users.
            foreach (var person in personList)
            {
                UserMapInfo p = new UserMapInfo();
                p.UserId = person.UserId;
                if (yunzhijiaPerson.Exists(a => a.phone == person.Phone))
                {
                    // Takes the YunZhiJia open id and photo from the matched profile, while phone
                    // and user name come from the local user.
                    var profile = yunzhijiaPerson.SingleOrDefault(a => a.phone == person.Phone);
                    p.OpenId = profile.openId;
                    p.PhotoUrl = profile.photoUrl;
                    // Every mapped entry is marked with user type "1".
                    p.UserType = "1";
                    p.Phone = person.Phone;
                    p.UserName = person.UserName;
                    xuntongmap.Add(p);
                }
            }
            if (KDConfiguration.Current.IsStartWriteDebugLog)
            {
                try
                {
                    Log.Logger.Info("BOS UpdatXunTongMap personList:", BOS.JSON.KDObjectConverter.SerializeObject(personList));
                    Log.Logger.Info("BOS UpdatXunTongMap yunzhijiaPerson:", BOS.JSON.KDObjectConverter.SerializeObject(yunzhijiaPerson));
                }
                catch (Exception ex)
                {
                    Log.Logger.Info("BOS UpdatXunTongMap Error", ex.Message);
                }
            }

            //先删除再插入
            ServiceFactory.GetUserXunTongService(ctx).DeleteXunTongUserMap(ctx, xuntongmap);
            // The delete runs before the update with the same list, so entries for the matched
            // users are replaced rather than merged.
            ServiceFactory.GetUserXunTongService(ctx).UpdateXunTongUserMap(ctx, xuntongmap);
            return;
        }

        private void UpdateRegUserInfo(Context ctx)
        {
            try
            {
                // Syncs only when the product uses the V2 registered-user policy and has an
                // instance id; any exception is logged and swallowed.
                ProductModel.KDProduct product = VerificationHelper.ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
                bool hasLicUserInfo = product.IsRegisterUserControlPolicyV2 && !string.IsNullOrEmpty(product.K3CloudProductInstanceID);
                if (hasLicUserInfo)
                {
                    ReadOnlyCollection<LoggedOnUserInfo> licRegUsers = product.RegUsers;

                    // Passport ids are synchronised first, and then the user information refresh
                    // is run.
                    UpdateDbUserPassportId(ctx, licRegUsers, product.K3CloudProductInstanceID);

                    UpdateDBUserInfo(ctx);
                }
            }
            catch (Exception e)
            {
                Logger.Info("BOS", "UpdateRegUserInfo error" + e.Message);
            }
        }

        /// <summary>
        /// 数据库用户passportid同步
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="licRegUsers"></param>
        /// <param name="K3CloudProductInstanceID"></param>
        private void UpdateDbUserPassportId(Context ctx, ReadOnlyCollection<LoggedOnUserInfo> licRegUsers, string K3CloudProductInstanceID)
        {
            // Nothing happens unless the group-member request succeeds.
            ResultInfo<string> result = CloudErpLicHelper.GetGroupMember(K3CloudProductInstanceID);
            if (result.Successful)
            {
                bool needUpdate = false;
                List<LoggedOnUserInfo> userupdate = new List<LoggedOnUserInfo>();
                List<LoggedOnUserInfo> newuserinsert = new List<LoggedOnUserInfo>();
                List<LoggedOnUserInfo> data_new = RegUserHelper.GetRegUsers(result.Result, K3CloudProductInstanceID, "K3Cloud_ERP").ToList(); //从租户管理获取的数据
                // A different count alone triggers an update, covering users removed from the
                // tenant even when no phone-level difference is found.
                needUpdate = !(data_new.Count == licRegUsers.Count); //数量不一致

                // Users whose phone exists in both lists but whose passport id or application
                // group differs are updated. For example, phone A with passport P1 locally and P2
                // remotely is included.
                userupdate = data_new.Where(a => licRegUsers.Exists(b => b.Phone == a.Phone && (b.KDPassportId != a.KDPassportId || b.ApplicationGroup != a.ApplicationGroup))).ToList();

                // Users returned by tenant management whose phone is absent from the licence list
                // are treated as new and passed to the same update call.
                newuserinsert = data_new.Where(a => !licRegUsers.Exists(b => b.Phone == a.Phone)).ToList();


                if (needUpdate || userupdate.Count > 0 || newuserinsert.Count > 0)
                {
                    if (userupdate.Count > 0)
                    {
                        ServiceFactory.GetUserService(ctx).UpdateUserPassportId(ctx, userupdate);
                    }
                    if (newuserinsert.Count > 0)
                    {
                        ServiceFactory.GetUserService(ctx).UpdateUserPassportId(ctx, newuserinsert);//独立版专有的用户被企业拉去后注册
                    }

                    //清除旧LicPassPortId数据
                    ServiceFactory.GetUserService(ctx).ResetUserLicPassPortID(ctx, K3CloudProductInstanceID);
                }
            }
        }

        //更新数据库用户信息
        private void UpdateDBUserInfo(Context ctx)
        {
            // The local timestamp is stored as a user parameter under the administrator id, and
            // the remote one comes from the management site.
            var localUserGroupInfoTimeStamp = ServiceFactory.GetUserParameterService(ctx).Load(ctx, "UserGroupInfoTimeStamp", FormConst.AdministratorID);

            MCSysParameterProxy mcproxy = new MCSysParameterProxy();
            mcproxy.HostURL = KDConfiguration.Current.ManagementSiteUrl;

            var mcUserGroupInfoTimeStamp = mcproxy.GetParamter("UserGroupInfoTimeStamp");
            // With no remote timestamp there is nothing to compare, so no refresh is done.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(mcUserGroupInfoTimeStamp))
            {
                return;
            }
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(localUserGroupInfoTimeStamp))
            {
                // Both values are parsed as long, so a non-numeric value throws. Remote 200
                // against local 150 refreshes; remote 150 against local 150 returns.
                if (long.Parse(mcUserGroupInfoTimeStamp) <= long.Parse(localUserGroupInfoTimeStamp))
                {
                    return;
                }
            }
            // Also reached when the local timestamp is empty, so a first run always refreshes.
            ServiceFactory.GetUserService(ctx).UpdateDBUserInfo(ctx);
        }
    }
}
