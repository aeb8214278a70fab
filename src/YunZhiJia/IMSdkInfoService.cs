/*
 * Fetches an IM ticket and a team name from the YunZhiJia open platform for the configured team.
 * Both methods take the same path. They read the team id (FEID) from the BOS_XunTongConfig system
 * parameter and require the team's key file {eid}.key under App_Data. They then build an
 * OpenAccessHelper from the id, the key path and the configured YunZhiJia URL, call the remote
 * API, and deserialize the JSON reply into NormalResult. A failed local step returns a prepared
 * NormalResult with success false, error code 110 and a localized message instead of throwing.
 */
using System;
using System.Data;

using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Log;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;


using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.XT.Open;
using Kingdee.XT.Open.Model;
using System.IO;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts.YunzhijiaAccess;

namespace Kingdee.BOS.App.Core.YunZhiJia
{
    /// <summary>
    /// OA的Ticket获取服务
    /// </summary>
    public class IMSdkInfoService : IIMSdkInfoService
    {
        /// <summary>
        /// Message template: {0} takes the operation name (imsdkticket or getteamname), and {1} the
        /// reason, such as a missing team id, a missing key file, the reply text or exception text.
        /// </summary>
        private string interfaceJsonError = ResManager.LoadKDString("云之家{0}接口异常，请稍后再试！返回值：{1}", "002002000004226",SubSystemType.BOS,new object[0]);
        private string errornoeid = ResManager.LoadKDString("无法查找到云之家团队id信息", "002002000004227", SubSystemType.BOS, new object[0]);
        private string errornoeidfile = ResManager.LoadKDString("请上传云之家团队私钥", "002002000004229", SubSystemType.BOS, new object[0]);
        private string imsdkticket = ResManager.LoadKDString("查询云之家IMticket", "002002000005257", SubSystemType.BOS, new object[0]);
        private string getteamname = ResManager.LoadKDString("查询云之家团队名称", "002002000005258", SubSystemType.BOS, new object[0]);

        /// <summary>
        /// 错误编码
        /// </summary>
        private string interfaceErrorCode = "110";
        /// <summary>
        /// 获取IMticket
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="privatevalue">授权动作</param>
        /// <param name="flag">判断是否自动跳转 1：自动跳转 0:不自动跳转</param>
        /// <param name="bizNo">业务编号</param>
        /// <param name="time">时间戳</param>
        /// <returns></returns>
        public NormalResult GetIMSdkTicket(Context ctx,string privatevalue, string flag, string bizNo, long time)
        {
            // Failure result returned from every early exit. A successfully deserialized reply
            // replaces it entirely, so code 110 and the false flag reach the caller only on local
            // failures.
            NormalResult res = new NormalResult();
            res.errorCode = interfaceErrorCode;
            res.success = false;
            string eid = string.Empty;
            // The team id comes only from system configuration here. A null parameter object or a
            // blank FEID stops the method before any file or network access.
            DynamicObject systemParam = ServiceFactory.GetSystemParameterService(ctx).Load(ctx, 0, 0, "BOS_XunTongConfig", 0, true);
            if (systemParam != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(systemParam["FEID"]))
            {
                eid = ObjectUtils.GetString(systemParam["FEID"]);
            }
            else
            {
                res.error = string.Format(this.interfaceJsonError, this.imsdkticket, this.errornoeid);
                return res;
            }

            // The key file must exist on disk before the helper is built. For a team id abc, the
            // path is App_Data/abc.key resolved to a physical path.
            string file_path = PathUtils.GetPhysicalPath("App_Data", string.Format("{0}.key", eid));
            if (!File.Exists(file_path))
            {
                res.error = string.Format(this.interfaceJsonError, this.imsdkticket, this.errornoeidfile);
                return res;
            }
            OpenAccessHelper xtOpen = new OpenAccessHelper(eid, file_path,KDConfiguration.Current.YunZhiJiaPathUrl);

            IMSDKGetTicketParaInfo ticketinfo = new IMSDKGetTicketParaInfo();
            ticketinfo.privatevalue = privatevalue;
            ticketinfo.flag = flag;
            ticketinfo.bizNo = bizNo;
            // Zero means no timestamp was given, so the field keeps the ticket info object's own
            // default instead of being set to 0.
            if (time!= 0)
            {
                ticketinfo.time = time;
            }
            string messageResult = xtOpen.GetTicket(ticketinfo);
            // A null or empty reply yields the failure result, and the template's reply slot is
            // then blank.
            if(string.IsNullOrEmpty(messageResult))
            {
                res.error = string.Format(this.interfaceJsonError, this.imsdkticket, messageResult);
                return res;
            }
            NormalResult result ;
            try
            {
                // Any JSON reply is passed through as the caller's result, including a remote
                // failure with its own error code.
                result = Newtonsoft.Json.JsonConvert.DeserializeObject<NormalResult>(messageResult);
            }
            catch (Exception ex)
            {
                res.error = string.Format(this.interfaceJsonError, this.imsdkticket, ex.Message);
                // Malformed JSON is logged and reported through the failure result instead of
                // letting the exception propagate.
                result = res;
                Logger.Error("IMSdkInfoService GetIMSdkTicket", ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// 获取云之家团队的名称
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ticket">ticket</param>
        /// <returns></returns>
        public NormalResult GetTeamName(Context ctx, string ticket)
        {
            NormalResult res = new NormalResult();
            res.errorCode = interfaceErrorCode;
            res.success = false;
            string eid = string.Empty;
            DynamicObject systemParam = ServiceFactory.GetSystemParameterService(ctx).Load(ctx, 0, 0, "BOS_XunTongConfig", 0, true);
            if (systemParam != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(systemParam["FEID"]))
            {
                eid = ObjectUtils.GetString(systemParam["FEID"]);
            }
            else
            {
                res.error = string.Format(this.interfaceJsonError, this.getteamname, this.errornoeid);
                return res;
            }

            string file_path = PathUtils.GetPhysicalPath("App_Data", string.Format("{0}.key", eid));
            if (!File.Exists(file_path))
            {
                res.error = string.Format(this.interfaceJsonError, this.getteamname, this.errornoeidfile);
                return res;
            }
            OpenAccessHelper xtOpen = new OpenAccessHelper(eid, file_path, KDConfiguration.Current.YunZhiJiaPathUrl);
            // Uses the same configuration, key and deserialization steps as GetIMSdkTicket. Only
            // the remote call differs, and it takes the ticket as its only argument.
            string messageResult = xtOpen.GetTeamName(ticket);
            if (string.IsNullOrEmpty(messageResult))
            {
                res.error = string.Format(this.interfaceJsonError, this.getteamname, messageResult);
                return res;
            }
            NormalResult result ;
            try
            {
                result = Newtonsoft.Json.JsonConvert.DeserializeObject<NormalResult>(messageResult);
            }
            catch (Exception ex)
            {
                res.error = string.Format(this.interfaceJsonError, this.getteamname, ex.Message);
                result = res;
                Logger.Error("IMSdkInfoService GetTeamName", ex.Message, ex);
            }
            return result;
        }


    }
}
