/*
 * Picks one notice to show the current passport at most once. The notice comes from a per-database
 * memory cache, from an HTTP service, or from a JSON copy kept in user parameters.
 * AcquireAdvertisement first checks the shared StaticFlag failure counter, the passport id and the
 * product instance code, then reads the cache. On a miss it calls GetAdvDataFromHttp, and a notice
 * that comes back is cached, saved by SaveAdvertisement and reported by RecordPublish. When no
 * notice is obtained, DealLastAdvertisement reloads the saved copy through LoadAdvertisement.
 * CheckPushingUser then decides visibility from a seen-by string of the form code:id1,id2 kept
 * under the AdvertisementUsers parameter.
 */
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.KDHttpUtility;
using Kingdee.BOS.VerificationHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Kingdee.BOS.App.Core.K3BD
{
    using Kingdee.BOS.BusinessEntity.K3BD.Advertisements;
    using Kingdee.BOS.Contracts.K3BD;

    public class AdvertisementService : IAdvertisementService
    {
        #region Fields

        private const string APP_ID = "YOUR_APP_ID";
        private const string APP_SECRET = "YOUR_APP_SECRET";
        private const string SALT = "YOUR_SALT";
        private const string CACHE_KEY = "Advertisement";
        /// <summary>
        /// Minutes; each SetCache call builds new TimeSpan(0, 20, 0), so a cached notice lives 20
        /// minutes.
        /// </summary>
        private const int CACHE_TIMEOUT = 20;

        #endregion Fields


        public AdvertisementService()
        { }

        private void WriteDebugLog(string msg)
        {
            //不再记录到debug.log文件中
        }

        #region IAdvertisementService 成员

        /// <summary>
        /// Returns the notice to display or null. A null comes back when a gate below fails, when
        /// the notice has a blank title, when no notice exists anywhere, or when this passport
        /// already saw it or is excluded.
        /// </summary>
        public AdvData AcquireAdvertisement(Context ctx)
        {
            // The counter is process-wide and is raised by GetAdvDataFromHttp on each failed
            // fetch. Once it reaches 5, every call returns here, before the cache is even read.
            if (StaticFlag.OnlineFailedTimes >= 5)
            {
                WriteDebugLog("Advertisement Push Failed : Online Advertisement Request Failed Over 5 times!");
                return null;
            }

            if (string.IsNullOrWhiteSpace(ctx.KDPassportId))
            {
                WriteDebugLog("Advertisement Push Failed : KDPassportId Is null or empty!");
                return null;
            }

            var prod_inst_code = GetProdInstCode(ctx);
            if (string.IsNullOrWhiteSpace(prod_inst_code))
            {
                WriteDebugLog("Advertisement Push Failed : Prod_Inst_Code Is null or empty!");
                return null;
            }


            // The cache entry is keyed by database id, this type's full name and CACHE_KEY, so
            // each database holds its own notice.
            AdvData adv = Kingdee.BOS.Util.CacheUtil.GetCache((ctx as Context).DBId, typeof(AdvertisementService).FullName, AdvertisementService.CACHE_KEY) as AdvData;
            if (adv == null)
            {
                WriteDebugLog("Advertisement from Cache is empty!");
                // On a miss the service is queried. A failure yields null and the code drops
                // through to the saved-copy path at the end of this method.
                adv = GetAdvDataFromHttp(prod_inst_code);
                if (adv != null)
                {
                    WriteDebugLog("Advertisement from Online is not empty!");
                    Kingdee.BOS.Util.CacheUtil.SetCache((ctx as Context).DBId, typeof(AdvertisementService).FullName, AdvertisementService.CACHE_KEY, adv, new TimeSpan(0, CACHE_TIMEOUT, 0));
                    // A fresh notice with another code clears the seen-by list before the notice is
                    // stored. Otherwise users recorded for the previous notice would keep the list
                    // under the old code. The same notice fetched again once the cache expired keeps
                    // its list, so users who saw it are not shown it again.
                    if (!Kingdee.BOS.Util.StringUtils.EqualsIgnoreCase(adv.Advertisement.Code, UPSERVICE.Load(ctx, "AdvertisementService", -1, "AdvertisementUsers").Split(':')[0].Trim()))
                    {
                        SaveAdverUsers(ctx, string.Empty);
                    }
                    SaveAdvertisement(ctx, adv);
                    // This reports the notice code as published for this instance. A failed post
                    // is only logged, so the notice is still shown.
                    RecordPublish(prod_inst_code, adv.Advertisement.Code);
                }
            }

            // Read after the possible reset above, so a new notice code sees the empty list rather
            // than the previous notice's ids.
            var advUsers = UPSERVICE.Load(ctx, "AdvertisementService", -1, "AdvertisementUsers");
            if (adv != null)
            {
                // A blank title blocks the notice here without touching the seen-by list.
                if (string.IsNullOrWhiteSpace(adv.Advertisement.Title))
                {
                    WriteDebugLog("Advertisement Push Failed : Advertisement Title Is null or empty!");
                    return null;
                }

                return CheckPushingUser(ctx, adv, ref advUsers);
            }
            else
            {
                // adv is null on this branch, so the saved JSON copy is the only remaining source.
                return DealLastAdvertisement(ctx, adv, ref advUsers);
            }
        }
        UserParameterService UPSERVICE = new UserParameterService();
        /// <summary>
        /// Fallback used when neither cache nor service supplied a notice. If a saved copy exists,
        /// it is parsed and put back into the 20-minute cache so later calls skip the HTTP request.
        /// Unlike the fresh path, no blank-title check is made before CheckPushingUser.
        /// </summary>
        private AdvData DealLastAdvertisement(Context ctx, AdvData adv, ref string advUsers)
        {
            var cachestr = UPSERVICE.Load(ctx, "AdvertisementService", -1, AdvertisementService.CACHE_KEY); ;
            if (string.IsNullOrWhiteSpace(cachestr))
            {
                WriteDebugLog("Advertisement from userparameter is empty！");
                Advertisement adv2 = new Advertisement();
                Kingdee.BOS.Util.CacheUtil.SetCache((ctx as Context).DBId, typeof(AdvertisementService).FullName, AdvertisementService.CACHE_KEY, adv2, new TimeSpan(0, CACHE_TIMEOUT, 0));
                return null;
            }

            // JObject.Parse throws on malformed JSON. Nothing here catches it, so the exception
            // leaves AcquireAdvertisement.
            adv = LoadAdvertisement(cachestr);

            Kingdee.BOS.Util.CacheUtil.SetCache((ctx as Context).DBId, typeof(AdvertisementService).FullName, AdvertisementService.CACHE_KEY, adv, new TimeSpan(0, CACHE_TIMEOUT, 0));
            return CheckPushingUser(ctx, adv, ref advUsers);
        }

        /// <summary>
        /// Shows a notice once per passport. Example: stored "N1:p1,p2", notice code "n1", passport
        /// p3. The codes match ignoring case and p3 is unseen, so the list becomes "N1:p1,p2,p3",
        /// is saved, and the notice is returned. For passport p1 the result is null and nothing is
        /// saved.
        /// </summary>
        private AdvData CheckPushingUser(Context ctx, AdvData adv, ref string advUsers)
        {
            // An empty or null PassportIds list means every passport may see the notice. A
            // non-empty list restricts it to those ids, whatever list is stored.
            bool isPassportLimited = adv.PassportIds != null && adv.PassportIds.Count > 0 && !adv.PassportIds.Contains(ctx.KDPassportId);
            if (!string.IsNullOrWhiteSpace(advUsers))
            {
                // A value without a colon, or the empty value written after a code change, skips
                // to the new-list branch below.
                if (advUsers.Split(':').Count() > 1)
                {
                    if (Kingdee.BOS.Util.StringUtils.EqualsIgnoreCase(adv.Advertisement.Code, advUsers.Split(':')[0].ToString().Trim()))
                    {
                        var userIds = new HashSet<string>();
                        var strUserIds = advUsers.Split(':')[1];

                        foreach (string userId in strUserIds.Split(','))
                        {
                            // The set uses default string equality, so passport ids match
                            // case-sensitively, while notice codes are compared ignoring case.
                            userIds.Add(userId);
                        }

                        // Seen or excluded passports get null, and the stored list is left
                        // unchanged.
                        if (userIds.Contains(ctx.KDPassportId) || isPassportLimited)
                        {
                            WriteDebugLog("Advertisement Push Failed : current user pushed or passportid is limited!");
                            return null;
                        }

                        advUsers = advUsers + "," + ctx.KDPassportId;
                        SaveAdverUsers(ctx, advUsers);
                        return adv;
                    }
                }
            }

            // Reached when there is no list, the list belongs to another code, or it lacks a
            // colon.
            if (isPassportLimited)
            {
                WriteDebugLog("Advertisement Push Failed : passportid is limited!");
                return null;
            }

            // Overwrites whatever was stored, starting a fresh list for this notice code with only
            // the current passport.
            advUsers = string.Format("{0}:{1}", adv.Advertisement.Code, ctx.KDPassportId);
            SaveAdverUsers(ctx, advUsers);

            return adv;
        }

        /// <summary>
        /// Returns the product instance id of the current product model. It serves both as the gate
        /// in AcquireAdvertisement and as the prod_Inst_Code sent to the service.
        /// </summary>
        private static string GetProdInstCode(Context ctx)
        {
            bool isPublicCloud;
            ProductModelContainer productModel = ProductModelContainerFactory.TryGetCurrent(ctx);
            isPublicCloud = productModel.KDProduct.IsPublicCloud;
            return productModel.KDProduct.K3CloudProductInstanceID;
        }

        /// <summary>
        /// Inverse of SaveAdvertisement, reading the same JSON keys. The key names must stay in
        /// step between the two methods. type is held as a number and cast back to char.
        /// </summary>
        private AdvData LoadAdvertisement(string oldStrAdv)
        {
            AdvData adv;
            var jsonobj = JObject.Parse(oldStrAdv);

            adv = new AdvData
            {
                Advertisement = new Advertisement
                {
                    Code = Convert.ToString(jsonobj["code"]),
                    Title = Convert.ToString(jsonobj["title"]),
                    Content = Convert.ToString(jsonobj["content"]),
                    Type = (char)((ushort)jsonobj["type"]),
                    Url = Convert.ToString(jsonobj["url"]),
                    ImageUrl = Convert.ToString(jsonobj["imageUrl"]),
                    PublishTime = Convert.ToDateTime(jsonobj["publishTime"].ToString())
                }
            };

            // A missing key gives null and a JSON null is not a JArray. Either way PassportIds
            // becomes null, which CheckPushingUser treats as no restriction.
            if (!(jsonobj["passportIds"] is JArray))
            {
                adv.PassportIds = null;
            }
            else
            {
                var list_pass = new List<string>();
                foreach (var userId in jsonobj["passportIds"] as JArray)
                {
                    list_pass.Add(Convert.ToString(userId));
                }
                adv.PassportIds = list_pass;
            }

            return adv;
        }

        /// <summary>
        /// Posts the instance code and notice code to {AdvertisementUrl}/advprodinstcodes with a
        /// 30000 ms (30 second) timeout. The response is ignored.
        /// </summary>
        private void RecordPublish(string prod_inst_code, string advCode)
        {
            var url = string.Format("{0}/advprodinstcodes",
                                    Kingdee.BOS.KDConfiguration.Current.AdvertisementUrl);

            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("appId", AdvertisementService.APP_ID);
            // Built exactly as in GetAdvDataFromHttp: the MD5 string of the constant followed by
            // the salt wrapped in braces, then lowercased.
            dict.Add("appSecret", MD5Compute.GetMD5String(AdvertisementService.APP_SECRET + "{" + AdvertisementService.SALT + "}").ToLowerInvariant());
            dict.Add("prod_Inst_Code", prod_inst_code);
            dict.Add("advertisementCode", advCode);

            try
            {
                Post.PostGetString(url, dict, null, null, 30000);
            }
            catch (Exception ex)
            {
                WriteDebugLog(string.Format(" Record Advertisement Publish Failed; Exception Message:{0}; Source:{1} ", ex.Message, ex.Source));
            }
        }

        /// <summary>
        /// Persists the notice as JSON under CACHE_KEY so DealLastAdvertisement can rebuild it
        /// after the memory cache expires. The char Type is written as a ushort so it round-trips
        /// as a number.
        /// </summary>
        private void SaveAdvertisement(Context ctx, AdvData adv)
        {
            var jsonobj = new JObject();

            jsonobj["code"] = adv.Advertisement.Code;
            jsonobj["title"] = adv.Advertisement.Title;
            jsonobj["content"] = adv.Advertisement.Content;
            jsonobj["type"] = (ushort)adv.Advertisement.Type;
            jsonobj["url"] = adv.Advertisement.Url;
            jsonobj["imageUrl"] = adv.Advertisement.ImageUrl;
            jsonobj["publishTime"] = adv.Advertisement.PublishTime;

            // A null list is saved as JSON null and reloads as null. An empty list is saved as an
            // empty array, which CheckPushingUser also treats as unrestricted.
            if (adv.PassportIds == null)
            {
                jsonobj["passportIds"] = null;
            }
            else
            {
                var jarray = new JArray();
                foreach (var userId in adv.PassportIds)
                {
                    jarray.Add(userId);
                }
                jsonobj["passportIds"] = jarray;
            }

            UPSERVICE.Save(ctx, "AdvertisementService", -1, jsonobj.ToString(), AdvertisementService.CACHE_KEY, true);

        }

        /// <summary>
        /// Asks the service for the notice of this instance, with a 30 second timeout. A thrown
        /// request, an empty reply or an unparsable reply each add one to the failure counter and
        /// return null. Only a reply with Code 200 resets the counter. A parsed reply with another
        /// code is still returned, without changing the counter.
        /// </summary>
        private AdvData GetAdvDataFromHttp(string prod_inst_code)
        {
            var url = string.Format("{0}/advertisements",
                                    Kingdee.BOS.KDConfiguration.Current.AdvertisementUrl);

            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("appId", AdvertisementService.APP_ID);
            dict.Add("appSecret", MD5Compute.GetMD5String(AdvertisementService.APP_SECRET + "{" + AdvertisementService.SALT + "}").ToLowerInvariant());
            dict.Add("prod_Inst_Code", prod_inst_code);

            string httpResult = string.Empty;

            try
            {
                //创建请求
                httpResult = Post.PostGetString(url, dict, null, null, 30000);
            }
            catch (Exception ex)
            {
                StaticFlag.OnlineFailedTimes++;
                WriteDebugLog(string.Format(" Get AdvData From Online Failed {2}; Exception Message:{0}; Source:{1} ", ex.Message, ex.Source, StaticFlag.OnlineFailedTimes));
                return null;
            }

            WriteDebugLog(httpResult);
            if (string.IsNullOrWhiteSpace(httpResult))
            {
                WriteDebugLog(string.Format(" Get AdvData From Online Failed {0}; ResponseStr is empty! ", StaticFlag.OnlineFailedTimes));
                StaticFlag.OnlineFailedTimes++;
                return null;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the response are not fetched
            // while it is loaded.
            doc.XmlResolver = null;
            try
            {
                // The reply may be XML whose inner text holds the JSON result. If LoadXml or the
                // parse of that text throws, the catch below retries with the raw reply as JSON.
                doc.LoadXml(httpResult);
                var obj = Post.GetResult<HttpResult>(doc.InnerText);
                // Data is re-serialized and then deserialized so that whatever shape GetResult
                // produced becomes an AdvData.
                var jsonobj = JsonConvert.DeserializeObject<AdvData>(JsonConvert.SerializeObject(obj.Data));
                if (obj.Code == 200)
                {
                    StaticFlag.OnlineFailedTimes = 0; //清零
                }
                return jsonobj;
            }
            catch
            {
                try
                {
                    var obj = Post.GetResult<HttpResult>(httpResult);
                    var jsonobj = JsonConvert.DeserializeObject<AdvData>(JsonConvert.SerializeObject(obj.Data));
                    if (obj.Code == 200)
                    {
                        StaticFlag.OnlineFailedTimes = 0; //清零
                    }
                    return jsonobj;
                }
                catch (Exception ex)
                {
                    // Both the XML-wrapped form and the raw form failed to parse.
                    WriteDebugLog(string.Format(" DeserializeObject AdvData Failed! Exception Message:{0}, Source:{1}", ex.Message, ex.Source));
                    StaticFlag.OnlineFailedTimes++;
                    return null;
                }
            }
        }

        /// <summary>
        /// Writes the seen-by string under the same key and arguments that AcquireAdvertisement
        /// loads. An empty string clears the list.
        /// </summary>
        private void SaveAdverUsers(Context ctx, string advUsers)
        {
            UPSERVICE.Save(ctx, "AdvertisementService", -1, advUsers, "AdvertisementUsers", true);
        }
        #endregion
    }

    /// <summary>
    /// Holds the fetch-failure counter as a static field, so every AdvertisementService instance in
    /// the process shares it.
    /// </summary>
    public class StaticFlag
    {
        private static int _onlineFailedTimes;

        public static int OnlineFailedTimes
        {
            get { return _onlineFailedTimes; }
            set { _onlineFailedTimes = value; }
        }
    }
}
