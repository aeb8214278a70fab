/*
 * Exposes cloud-platform calls for the ICloudPlatServcie contract. SendTips, UpdateTopicState,
 * ReadTips, ReadAllTips and Authentication pass their arguments unchanged to YunZhiJiaHelper and
 * return its result. The two help-assistant methods work differently. They build a parameter
 * dictionary from the request and post it to an endpoint under the configured YungYingMsgAPIUrl.
 * They then deserialize the reply text into a typed result. The class has no fields, so calls
 * share no state and can come in any order.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.Contracts.CloudPlat;
using Kingdee.BOS.App;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.CloudPlatform;
using Kingdee.BOS.Contracts;

using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.YunZhiJia;
using Kingdee.BOS.App.Core;

using Kingdee.BOS.ServiceFacade;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Util;

using Kingdee.BOS.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.BusinessFlow;
using HelpAssistant = Kingdee.BOS.BusinessEntity.HelpAssistant;


namespace Kingdee.BOS.App.Core.CloudPlat
{
    public class CloudPlatService : ICloudPlatServcie
    {
        /// <summary>
        /// 发送一条智小助渠道消息
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="topicinfo">智小助渠道消息实体</param>
        /// <returns>返回结果</returns>
        public ResultInfo<ForumTopicResult> SendTips(Context ctx, ForumTopicInfo topicinfo)
        {
            // There is no validation or error handling here, and the same holds for the four
            // forwarding methods below. Whatever YunZhiJiaHelper returns or throws reaches the
            // caller as is.
            return YunZhiJiaHelper.SendTips(ctx, topicinfo);
        }

        /// <summary>
        /// 跳转智小助渠道消息以后更新该消息状态
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="topiclistinfo">智小助渠道消息实体</param>
        /// <returns>返回结果</returns>
        public ResultInfo<ForumTopicResult> UpdateTopicState(Context ctx, ForumTopicList topiclistinfo)
        {
            return YunZhiJiaHelper.UpdateTopicState(ctx, topiclistinfo);
        }

        /// <summary>
        /// 已办待办跳转前校验
        /// </summary>
        /// <param name="ctx">当前上下文信息</param>
        /// <param name="view">显示层IDynamicForm接口</param>
        /// <param name="authcode">授权码</param>
        /// <param name="tid">智小助渠道消息ID</param>
        /// <returns>返回结果</returns>
        public ResultInfo<ForumTopicResult> ReadTips(Context ctx, IDynamicFormView view, string authcode, string tid)
        {
            return YunZhiJiaHelper.ReadTips(ctx, view, authcode, tid);
        }

        /// <summary>
        /// 单个智小助渠道消息处理方法
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="view">显示层IDynamicForm接口</param>
        /// <param name="authcode">授权码</param>
        /// <param name="redirecturl">处理地址</param>
        /// <returns>返回结果</returns>
        public ResultInfo<ForumTopicResult> ReadAllTips(Context ctx, IDynamicFormView view, string authcode, string redirecturl)
        {
            return YunZhiJiaHelper.ReadAllTips(ctx, view, authcode, redirecturl);
        }

        /// <summary>
        /// 云之家发消息前，云时代接口需要先校验认证，判断当前登录产品授权码
        /// </summary>
        /// <param name="ctx">当前上下文信息</param>
        /// <param name="prod_inst_code">产品授权码</param>
        /// <param name="uid">用户ID</param>
        /// <returns>返回结果</returns>
        public ResultInfo<YunZhiJiaAuthResult> Authentication(Context ctx, string prod_inst_code, string uid)
        {
            return YunZhiJiaHelper.Authentication(ctx, prod_inst_code,uid);
        }

        /// <summary>
        /// 获取产品帮助助手数据
        /// </summary>
        /// <param name="ctx">当前上下文信息</param>
        /// <param name="request">请求参数</param>
        /// <returns>返回结果</returns>
        public HelpAssistant.HelpAssistantResult<List<HelpAssistant.HelpAssistantantInfo>> UpdateHelpAssistInfo(Context ctx, HelpAssistant.HelpAssistantRequestInfo request)
        {
            // This object is created before the try so the catch block has something to mark as
            // failed. It is replaced only when deserialization succeeds at the end of the try. On
            // any earlier exception the caller gets this fresh instance with success false and the
            // message filled in.
            HelpAssistant.HelpAssistantResult<List<HelpAssistant.HelpAssistantantInfo>> result = new HelpAssistant.HelpAssistantResult<List<HelpAssistant.HelpAssistantantInfo>>();
            string postResult = string.Empty;
            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // The code, dbid and version keys are always added, even when the request values
                // are null. A null request throws here and is reported through the catch.
                dict.Add("code", request.Prod_inst_code);
                dict.Add("dbid", request.DBId);
                dict.Add("version", request.VersionId);
                // increDate is optional. A null, empty or whitespace value leaves the key out
                // entirely instead of sending a blank, so IncreDate = " " gives a three-key
                // dictionary.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(request.IncreDate))
                {
                    dict.Add("increDate", request.IncreDate);
                }
                // The configured base is joined to the path with no separator, so it must end in
                // '/'. A base without the trailing slash would run straight into "api".
                string path = $"{KDConfiguration.Current.YungYingMsgAPIUrl}api/outside/getNewHelper";
                // The call returns the reply as a string, so this method waits for the whole round
                // trip before going on.
                postResult = KDHttpUtility.RequestUtility.HttpPost(path, dict, 30 * 1000);
                // A reply that cannot be read as the generic result type throws and is reported
                // through the catch, the same way as a network failure.
                result = KDObjectConverter.DeserializeObject<HelpAssistant.HelpAssistantResult<List<HelpAssistant.HelpAssistantantInfo>>>(postResult);
            }
            catch (Exception ex)
            {
                // Every exception becomes the same fixed prefix plus ex.Message. Callers can show
                // the text but cannot tell a transport error from a parse error by type.
                result.success = false;
                result.message = $"获取产品帮助助手数据失败:{ex.Message}";
            }
            return result;
        }

        /// <summary>
        /// 获取新帮助助手红点数据
        /// </summary>
        /// <returns>返回结果</returns>
        public HelpAssistant.HelpAssistantResult<List<HelpAssistant.NewHelperRedInfo>> GetNewHelperRed(Context ctx, HelpAssistant.HelpAssistantRequestInfo request)
        {
            // Follows the same flow as UpdateHelpAssistInfo, with the same request fields and the
            // same increDate rule. Only the endpoint, the element type NewHelperRedInfo and the
            // failure prefix differ.
            HelpAssistant.HelpAssistantResult<List<HelpAssistant.NewHelperRedInfo>> result = new HelpAssistant.HelpAssistantResult<List<HelpAssistant.NewHelperRedInfo>>();
            string postResult = string.Empty;
            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("code", request.Prod_inst_code);
                dict.Add("dbid", request.DBId);
                dict.Add("version", request.VersionId);
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(request.IncreDate))
                {
                    dict.Add("increDate", request.IncreDate);
                }
                // Uses the getNewHelperRed endpoint under the same base, so the trailing-slash
                // rule applies here too.
                string path = $"{KDConfiguration.Current.YungYingMsgAPIUrl}api/outside/getNewHelperRed";
                postResult = KDHttpUtility.RequestUtility.HttpPost(path, dict, 30 * 1000);
                result = KDObjectConverter.DeserializeObject<HelpAssistant.HelpAssistantResult<List<HelpAssistant.NewHelperRedInfo>>>(postResult);
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = $"获取新帮助助手红点数据失败:{ex.Message}";
            }
            return result;
        }
    }
}
