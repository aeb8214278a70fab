/*
 * Builds and publishes the menu of a mobile public account and manages public accounts through the
 * static Kingdee.Xuntong.Menu.PubMenuApi calls, wrapping each outcome in a KDWeiXinResult with a
 * message and a result code. CreateMenu reads the account record and the enterprise configuration,
 * checks that the enterprise key file exists on the server, then turns the database menu rows from
 * KDWeiboUtils.GetMenusFromDB into a two-level JSON array via LoadButtonGroup. Every remote call
 * first sets the shared static PubMenuApi.yunzhijiaurl from the current configuration, so that
 * assignment must stay ahead of the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using Kingdee.BOS.JSON;
using Kingdee.BOS.App.Core.WeiXin;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core.Messages.XunTong;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.KDWeibo;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.WeiXin;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.KDWeibo
{
    /// <summary>
    /// Holds no instance state besides the NowTicks clock, so one instance can serve any number of
    /// calls.
    /// </summary>
    public class KDWeiboMenuService : IKDWeiboMenuService
    {
        /// <summary>
        /// Publishes the menu with no URL placeholder substitution.
        /// </summary>
        public KDWeiXinResult CreateMenu(Context ctx, object acctId)
        {
            return CreateMenu(ctx, acctId, null);
        }

        /// <summary>
        /// Result codes: -1 for a missing account, missing enterprise configuration, missing key
        /// file or a false return from the remote call; 400 when the remote call throws; 1
        /// otherwise. The three checks run in order and the first failure returns immediately,
        /// before anything is sent.
        /// </summary>
        public KDWeiXinResult CreateMenu(Context ctx, object acctId, Dictionary<string, string> variables)
        {
            KDWeiXinResult result = new KDWeiXinResult();
            IMetaDataService bdmMetaDataService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata bdmFormMetadata = bdmMetaDataService.Load(ctx, "BOS_PublicAccount") as FormMetadata;
            var bdmMetaModel = bdmFormMetadata.BusinessInfo;
            var bdmViewService = new ViewService();
            // acctId is the primary key of the public account record; a missing record or a blank
            // AccountID stops here.
            DynamicObject bdmModel = bdmViewService.LoadSingle(ctx, acctId, bdmMetaModel.GetDynamicObjectType());
            if (bdmModel == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(bdmModel["AccountID"]))
            {
                result.Message = string.Format(ResManager.LoadKDString("内存为{0}的公共号不存在，或公共号编码为空!", "002002030030195", SubSystemType.WEB), acctId);
                result.Resultcode = -1;
                return result;
            }

            // The menu JSON is built before the configuration checks, so it is built even when a
            // later check fails.
            JSONArray menuArray = LoadButtonGroup(ctx, acctId, variables);
            ISystemParameterService systemParameterService = new SystemParameterService();
            // FEID from the enterprise configuration parameter names the key file and is sent as
            // the enterprise code.
            DynamicObject xtcModel = systemParameterService.Load(ctx, 0, 0, "BOS_XunTongConfig");
            if (xtcModel == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(xtcModel["FEID"]))
            {
                result.Message = string.Format(ResManager.LoadKDString("加载企业号参数错误!请到[参数设置->移动平台->企业号]进行配置!", "002002030030196", SubSystemType.WEB));
                result.Resultcode = -1;
                return result;
            }
            string mcode = xtcModel["FEID"].ToString();
            string mid = bdmModel["AccountID"].ToString();

            // The key file is App_Data/{FEID}.key; with FEID "123" the path ends in "123.key".
            string keyFile = Path.Combine(XTUtils.GetKeyPath("App_Data"), string.Format("{0}.key", mcode));
            if (!File.Exists(keyFile))
            {
                result.Message = string.Format(ResManager.LoadKDString("服务器端迅通key文件不存在:{0}!", "002002030030197", SubSystemType.WEB), keyFile);
                result.Resultcode = -1;
                return result;
            }

            bool ret = true;
            try
            {
                // The API URL lives in a static field, so it is reset from configuration before
                // every call.
                Kingdee.Xuntong.Menu.PubMenuApi.yunzhijiaurl = KDConfiguration.Current.YunZhiJiaPathUrl;
                ret = Kingdee.Xuntong.Menu.PubMenuApi.CreateMenu(mcode, mid, keyFile, menuArray.ToString());
                // This code is set even when the call returns false; the check below then replaces
                // it with -1.
                result.Resultcode = 1;
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
                result.Resultcode = 400;
            }
            // Only a false return with no exception reaches this branch, because an exception
            // leaves ret true and fills Message. So a thrown call keeps code 400, and a plain
            // false gets the generic failure text with -1.
            if (!ret && string.IsNullOrWhiteSpace(result.Message))
            {
                result.Message = ResManager.LoadKDString("调用创建菜单接口失败!", "002002030030198", SubSystemType.WEB);
                result.Resultcode = -1;
            }
            return result;
        }

        /// <summary>
        /// 获取发布的公共号
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="mid">管理员</param>
        public KDWeiXinResult GetXTpubs(Context ctx, object mid)
        {
            KDWeiXinResult result = new KDWeiXinResult();
            string backInfo = string.Empty;
            try
            {
                Kingdee.Xuntong.Menu.PubMenuApi.yunzhijiaurl = KDConfiguration.Current.YunZhiJiaPathUrl;
                backInfo = Kingdee.Xuntong.Menu.PubMenuApi.GetXTpubs(mid.ToString());
                result.BackInfo = backInfo;
                if (backInfo.IndexOf("error:") > -1)
                {
                    result.Message = string.Format(ResManager.LoadKDString("获取所有公共号失败：{0}", "002002000003402", SubSystemType.WEB), backInfo);
                    result.Resultcode = -1;
                }
                else
                {
                    result.Resultcode = 1;
                }
            }
            catch (Exception ex)
            {
                result.Message = string.Format(ResManager.LoadKDString("获取所有公共号失败：{0}", "002002000003402", SubSystemType.WEB), ex.Message);
                result.Resultcode = -1;
            }
            return result;
        }

        /// <summary>
        /// 创建公共号
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="pname">公共号名称,最长20个字符</param>
        /// <param name="pkey">公共号标识,最长10个字符</param>
        /// <param name="photoname">公共号LOGO名称</param>
        /// <param name="photobase64">公共号LOGO Base64</param>
        public KDWeiXinResult CreatePub(Context ctx, object pname, object pkey, object photoname, object photobase64)
        {
            KDWeiXinResult result = new KDWeiXinResult();
            IMetaDataService bdmMetaDataService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata bdmFormMetadata = bdmMetaDataService.Load(ctx, "BOS_PublicAccount") as FormMetadata;
            var bdmMetaModel = bdmFormMetadata.BusinessInfo;
            var bdmViewService = new ViewService();
            ISystemParameterService systemParameterService = new SystemParameterService();
            DynamicObject xtcModel = systemParameterService.Load(ctx, 0, 0, "BOS_XunTongConfig");
            if (xtcModel == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(xtcModel["FEID"]))
            {
                result.Message = string.Format(ResManager.LoadKDString("加载企业号参数错误!请到[参数设置->移动平台->企业号]进行配置!", "002002030030196", SubSystemType.WEB));
                result.Resultcode = -1;
                return result;
            }
            // FEID is checked above, but FEName is read without a check.
            string mcode = ObjectUtils.GetString(xtcModel["FEID"]);
            string mname = ObjectUtils.GetString(xtcModel["FEName"]);
            string keyFile = Path.Combine(XTUtils.GetKeyPath("App_Data"), string.Format("{0}.key", mcode));
            if (!File.Exists(keyFile))
            {
                result.Message = string.Format(ResManager.LoadKDString("服务器端迅通key文件不存在:{0}!", "002002030030197", SubSystemType.WEB), keyFile);
                result.Resultcode = -1;
                return result;
            }
            string backInfo = string.Empty;
            try
            {
                Kingdee.Xuntong.Menu.PubMenuApi.yunzhijiaurl = KDConfiguration.Current.YunZhiJiaPathUrl;
                backInfo = Kingdee.Xuntong.Menu.PubMenuApi.CreatePub(mcode, mname, HttpUtility.UrlEncode(pname.ToString()), pkey.ToString(), photoname.ToString(), photobase64.ToString(), keyFile);
                result.BackInfo = backInfo;
                result.Resultcode = 1;
            }
            catch (Exception ex)
            {
                result.Message = string.Format(ResManager.LoadKDString("调用创建公共号{0}失败! {1}  ", "002002000003403", SubSystemType.WEB), pname, ex.Message);
                result.Resultcode = -1;
            }
            return result;
        }

        /// <summary>
        /// 设置公共号管理员
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="mid">管理员</param>
        /// <param name="pubid">公共号PK</param>
        /// <param name="pkey">通讯Key</param>
        /// <param name="sayid">管理员MID</param>
        /// <param name="ssb">设备号</param>
        public KDWeiXinResult SetPubAdmin(Context ctx, string mid, string pubid, string pkey, List<string> sayid, string ssb)
        {
            KDWeiXinResult result = new KDWeiXinResult();
            string backInfo = string.Empty;
            try
            {
                string timestamp = DateTimeFormatUtils.CurrentTimeMillis().ToString();
                Kingdee.Xuntong.Menu.PubMenuApi.yunzhijiaurl = KDConfiguration.Current.YunZhiJiaPathUrl;
                backInfo = Kingdee.Xuntong.Menu.PubMenuApi.SetPubAdmin(mid, pubid, pkey, sayid, ssb, timestamp);
                result.BackInfo = backInfo;
                if (backInfo.IndexOf("error:") > -1)
                {
                    result.Message = string.Format(ResManager.LoadKDString("设置公共号管理员：{0}", "002002000003404", SubSystemType.WEB), backInfo);
                    result.Resultcode = -1;
                }
                else
                {
                    result.Resultcode = 1;
                }
            }
            catch (Exception ex)
            {
                result.Message = string.Format(ResManager.LoadKDString("设置公共号管理员：{0}", "002002000003404", SubSystemType.WEB), ex.Message);
                result.Resultcode = -1;
            }
            return result;
        }

        /// <summary>
        /// 判断是否存在该拼音名称的公共号
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="mid">企业号</param>
        /// <param name="pubName">拼音名称</param>
        public KDWeiXinResult IsExistPubacc(Context ctx, object mid, object pubName)
        {
            KDWeiXinResult result = new KDWeiXinResult();
            string backInfo = string.Empty;
            try
            {
                Kingdee.Xuntong.Menu.PubMenuApi.yunzhijiaurl = KDConfiguration.Current.YunZhiJiaPathUrl;
                backInfo = Kingdee.Xuntong.Menu.PubMenuApi.IsExistPubacc(mid.ToString(), pubName.ToString());
                JSONObject response = KDObjectConverter.DeserializeObject<JSONObject>(backInfo);
                if (!response.ContainsKey("success") || !response.ContainsKey("data"))
                {
                    result.Message = string.Format(ResManager.LoadKDString("判断是否存在公共号：{0}", "002002000004558", SubSystemType.WEB), response["error"]);
                    result.Resultcode = -1;
                    return result;
                }
                if (response["success"].ToString() == "false")
                {
                    result.Message = string.Format(ResManager.LoadKDString("判断是否存在公共号：{0}", "002002000004558", SubSystemType.WEB), response["error"]);
                    result.Resultcode = -1;
                    return result;
                }
                // "data" is itself parsed again from its string form, then scanned for
                // "existPubaccName".
                JSONObject responseData = KDObjectConverter.DeserializeObject<JSONObject>(response["data"].ToString());
                foreach (var entry in responseData)
                {
                    if (entry.Key == "existPubaccName")
                    {
                        // Lower-casing gives callers a stable text to compare, e.g. "True" becomes
                        // "true". If the key is absent, BackInfo stays unset while the code is
                        // still 1.
                        result.BackInfo = entry.Value.ToString().ToLowerInvariant();
                        break;
                    }
                }
                result.Resultcode = 1;
            }
            catch (Exception ex)
            {
                result.Message = string.Format(ResManager.LoadKDString("判断是否存在公共号：{0}", "002002000004558", SubSystemType.WEB), ex.Message);
                result.Resultcode = -1;
            }
            return result;
        }

        /// <summary>
        /// Rows that WeiXinUtils.TryParse rejects are skipped. Rows with ParentMenu 0 become
        /// top-level menus keyed by Id; all others are grouped under their ParentMenu id. A child
        /// whose parent id is not among the top-level menus is collected but never emitted.
        /// Top-level menus and each child list are ordered by Seq.
        /// </summary>
        JSONArray LoadButtonGroup(Context ctx, object acctId, Dictionary<string, string> variables)
        {
            DynamicObject[] models = KDWeiboUtils.GetMenusFromDB(ctx, acctId);
            Dictionary<long, WeiXinMenu> parentMenus = new Dictionary<long, WeiXinMenu>();
            Dictionary<long, List<WeiXinMenu>> subMenus = new Dictionary<long, List<WeiXinMenu>>();
            foreach (DynamicObject model in models)
            {
                WeiXinMenu menu;
                if (WeiXinUtils.TryParse(model, out menu))
                {
                    #region 替换Url中的通配符
                    // Placeholders are substituted before grouping, so parent and child URLs are
                    // treated alike.
                    if (variables != null && variables.Count > 0)
                    {
                        foreach (var var in variables)
                        {
                            if ("%SERVERURL%" == var.Key && !string.IsNullOrWhiteSpace(var.Value))
                            {
                                string serverUrl = var.Value.EndsWith("/") ? var.Value : var.Value + "/";
                                menu.Url = StringUtils.ReplaceFirst(StringUtils.ReplaceFirst(menu.Url, "%SERVERURL%/", serverUrl), "%SERVERURL%", serverUrl);
                            }
                            else
                            {
                                // string.Replace swaps every occurrence of the other keys.
                                menu.Url = menu.Url.Replace(var.Key, var.Value);
                            }
                        }
                    }
                    #endregion
                    // The row's FAppId becomes the appid written into the JSON.
                    menu.ObjectTypeName = model["FAppId"].ToString();
                    if (menu.ParentMenu == 0)
                    {
                        // A later row with the same Id overwrites the earlier one.
                        parentMenus[menu.Id] = menu;
                    }
                    else
                    {
                        if (!subMenus.ContainsKey(menu.ParentMenu))
                        {
                            subMenus[menu.ParentMenu] = new List<WeiXinMenu>();
                        }
                        subMenus[menu.ParentMenu].Add(menu);
                    }
                }
            }
            Dictionary<long, WeiXinMenu> topMenus = new Dictionary<long, WeiXinMenu>();
            if (parentMenus != null && parentMenus.Count > 0)
            {
                topMenus = parentMenus.OrderBy(p => p.Value.Seq).ToDictionary(k => k.Key, v => v.Value); //排序
            }
            JSONArray array = new JSONArray();
            // One counter runs across both levels, so ids within one call never repeat the counter
            // part. With NowTicks at 500 the first parent gets "menu5000" and its first child
            // "btn5001"; NowTicks is read again for each id.
            int menuKey = 0;
            bool isEncode = true;
            foreach (var pair in topMenus)
            {
                var parentMenu = pair.Value;
                JSONObject lv1 = new JSONObject();
                lv1["id"] = string.Format("menu{1}{0}", menuKey++, NowTicks);
                lv1["name"] = HttpUtility.UrlEncode(parentMenu.Name);
                lv1["appid"] = parentMenu.ObjectTypeName;
                // isEncode is set to true above, so names and URLs go out URL-encoded.
                lv1["url"] = isEncode ? HttpUtility.UrlEncode(parentMenu.Url) : parentMenu.Url;
                lv1["android"] = "";
                lv1["ios"] = "";
                lv1["key"] = "";
                // A parent with children has its own url and appid cleared and becomes type "menu"
                // holding a "sub" array; a parent without children is a direct "view" link. A
                // parent whose group exists but is empty still gets type "menu" with an empty
                // "sub".
                if (subMenus.ContainsKey(pair.Key))
                {
                    lv1["url"] = "";
                    lv1["appid"] = "";
                    JSONArray subArray = new JSONArray();
                    if (subMenus[pair.Key] != null && subMenus[pair.Key].Count > 0)
                    {
                        var subs = subMenus[pair.Key].OrderBy(p => p.Seq).ToList(); //排序
                        foreach (var sub in subs)
                        {
                            JSONObject lv2 = new JSONObject();
                            lv2["id"] = string.Format("btn{1}{0}", menuKey++, NowTicks);
                            lv2["name"] = HttpUtility.UrlEncode(sub.Name);
                            lv2["appid"] = sub.ObjectTypeName;
                            lv2["url"] = isEncode ? HttpUtility.UrlEncode(sub.Url) : sub.Url;
                            lv2["type"] = "view";
                            lv2["android"] = "";
                            lv2["ios"] = "";
                            lv2["key"] = "";
                            subArray.Add(lv2);
                        }
                    }
                    lv1["sub"] = subArray;
                    lv1["type"] = "menu";
                }
                else
                {
                    lv1["type"] = "view";
                }
                array.Add(lv1);
            }
            return array;
        }

        /// <summary>
        /// Takes DateTime.Now ticks (100-nanosecond units, local time), subtracts a fixed constant
        /// and divides by 10000, giving a whole millisecond count used only to make menu ids
        /// distinct between calls.
        /// </summary>
        long NowTicks
        {
            get { return (DateTime.Now.Ticks - 621355968000000000L) / 10000; }
        }
    }

    /// <summary>
    /// Holds the database query that feeds LoadButtonGroup.
    /// </summary>
    public static class KDWeiboUtils
    {
        /// <summary>
        /// Loads only the eight listed fields of the menu detail form, keeping rows whose
        /// FOfficialAccount equals acctId and whose FStatus is '1'.
        /// </summary>
        public static DynamicObject[] GetMenusFromDB(Context ctx, object acctId)
        {
            IMetaDataService bdmMetaDataService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata bdmFormMetadata = bdmMetaDataService.Load(ctx, "MOB_PublishKDWeiboMenuDetail") as FormMetadata;
            var bdmMetaModel = bdmFormMetadata.BusinessInfo;
            IViewService bdmViewService = ServiceHelper.GetService<IViewService>();
            List<SelectorItemInfo> selectors = new List<SelectorItemInfo>();
            selectors.Add(new SelectorItemInfo("FMenuLevel"));
            selectors.Add(new SelectorItemInfo("FMenuType"));
            selectors.Add(new SelectorItemInfo("FParentMenu"));
            selectors.Add(new SelectorItemInfo("FName"));
            selectors.Add(new SelectorItemInfo("FUrl"));
            selectors.Add(new SelectorItemInfo("FSeq"));
            selectors.Add(new SelectorItemInfo("FStatus"));
            selectors.Add(new SelectorItemInfo("FAppId"));
            OQLFilter filter = new OQLFilter()
            {
                new OQLFilterHeadEntityItem()
                {
                    // acctId is turned into text and each single quote doubled before being placed
                    // inside the quoted filter, e.g. "a'b" becomes "a''b".
                    FilterString = string.Format(" FOfficialAccount = '{0}' AND FStatus = '1' ", Convert.ToString(acctId).Replace("'", "''"))
                }
            };
            DynamicObject[] models = bdmViewService.Load(ctx, bdmMetaModel, selectors, filter);
            return models;
        }
    }
}
