/*
 * Queries supplier data from the YunZhiJia open platform: the supplier list, and the latest person
 * in charge or contact for given supplier codes. Each method takes an optional team id and falls
 * back to FEID from the BOS_XunTongConfig system parameter when it is blank. Each then requires
 * the team's key file {eid}.key under App_Data, calls the matching OpenAccessHelper method, and
 * deserializes the JSON reply into its own result type. Local failures return a result with
 * success false, error code 109 and a localized message built from one shared template.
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

using Kingdee.BOS.Core.YunZhiJia;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.XT.Open;
using System.IO;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts.YunzhijiaAccess;

namespace Kingdee.BOS.App.Core.YunZhiJia
{
    /// <summary>
    /// 供应商信息接口服务
    /// </summary>
    public class SupplierInfoService : ISupplierInfoService
    {
        /// <summary>
        /// {0} receives the operation name (getSupplier, getSupplierCharge or getSupplierContact),
        /// and {1} the failure reason or reply text.
        /// </summary>
        private string interfaceJsonError = ResManager.LoadKDString("云之家{0}接口异常，请稍后再试！返回值：{1}", "002002000004226",SubSystemType.BOS,new object[0]);
        private string errornoeid = ResManager.LoadKDString("无法查找到云之家团队id信息", "002002000004227", SubSystemType.BOS, new object[0]);
        private string errornoeidfile = ResManager.LoadKDString("请上传云之家团队私钥", "002002000004229", SubSystemType.BOS, new object[0]);

        private string getSupplier = ResManager.LoadKDString("查询供应商信息", "002002000004228", SubSystemType.BOS, new object[0]);
        private string getSupplierCharge = ResManager.LoadKDString("查询供应商的负责人信息", "002002000004230", SubSystemType.BOS, new object[0]);
        private string getSupplierContact = ResManager.LoadKDString("查询供应商的联系人信息", "002002000004225", SubSystemType.BOS, new object[0]);

        /// <summary>
        /// 错误编码
        /// </summary>
        private string interfaceErrorCode = "109";
        /// <summary>
        /// 获取供应商信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="begin">开始序号</param>
        /// <param name="time">上次更新时间.long型.数据变更周期内，该返回结果不变</param>
        /// <param name="count">查询的总条数,默认值1000</param>
        /// <returns></returns>
        public SupplierResult GetAllSupplier(Context ctx, string eid, int begin = 0, long time = 0, int count = 1000)
        {
            // Failure result for early exits. A parsed reply replaces it entirely, so code 109
            // appears only on local failures.
            SupplierResult res = new SupplierResult();
            res.errorCode = interfaceErrorCode;
            res.success = false;

            // A supplied team id skips the configuration lookup. This lets a caller query a team
            // other than the configured one, as long as that team's key file exists.
            if(ObjectUtils.IsNullOrEmptyOrWhiteSpace(eid))
            {
                DynamicObject systemParam = ServiceFactory.GetSystemParameterService(ctx).Load(ctx, 0, 0, "BOS_XunTongConfig", 0, true);
                if (systemParam!=null&&!ObjectUtils.IsNullOrEmptyOrWhiteSpace(systemParam["FEID"]))
                {
                    eid = ObjectUtils.GetString(systemParam["FEID"]);
                }
                else
                {
                    res.error = string.Format(this.interfaceJsonError, this.getSupplier, this.errornoeid);
                    return res;
                }
            }
            // The key path depends on whichever eid was chosen. A team id without a key file stops
            // here, before any remote call.
            string file_path = PathUtils.GetPhysicalPath("App_Data", string.Format("{0}.key", eid));
            if (!File.Exists(file_path))
            {
                res.error = string.Format(this.interfaceJsonError, this.getSupplier, this.errornoeidfile);
                return res;
            }
            OpenAccessHelper xtOpen = new OpenAccessHelper(eid, file_path,KDConfiguration.Current.YunZhiJiaPathUrl);
            // Paging arguments pass through unchanged. With the defaults, begin is 0, time is 0
            // and count is 1000.
            string messageResult = xtOpen.GetAllSupplier(begin, time, count);
            // An empty or null reply counts as failure, and the template's reply slot is then
            // blank.
            if(string.IsNullOrEmpty(messageResult))
            {
                res.error = string.Format(this.interfaceJsonError, this.getSupplier, messageResult);
                return res;
            }
            SupplierResult result ;
            try
            {
                // Whatever the reply describes, including a remote error, becomes the returned
                // result.
                result = Newtonsoft.Json.JsonConvert.DeserializeObject<SupplierResult>(messageResult);
            }
            catch (Exception ex)
            {
                res.error = string.Format(this.interfaceJsonError, this.getSupplier, ex.Message);
                // Parse errors are logged and turned into the failure result rather than thrown.
                result = res;
                Logger.Error("SupplierInfoService GetAllSupplier", ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// 获取供应商最新一个负责人信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="suppliersCode">须同步的供应商的编码，不可为空值.多个以逗号（,）分割</param>
        /// <param name="time">上次更新时间.long型.数据变更周期内，该返回结果不变</param>
        /// <returns></returns>
        public SupplierChargeResult GetSupplierCharge(Context ctx, string eid,string suppliersCode, long time = 0)
        {
            SupplierChargeResult res = new SupplierChargeResult();
            res.errorCode = interfaceErrorCode;
            res.success = false;

            // Same team id fallback as GetAllSupplier; the error text names the person-in-charge
            // query instead.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(eid))
            {
                DynamicObject systemParam = ServiceFactory.GetSystemParameterService(ctx).Load(ctx, 0, 0, "BOS_XunTongConfig", 0, true);
                if (systemParam != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(systemParam["FEID"]))
                {
                    eid = ObjectUtils.GetString(systemParam["FEID"]);
                }
                else
                {
                    res.error = string.Format(this.interfaceJsonError, this.getSupplierCharge, this.errornoeid);
                    return res;
                }
            }
            string file_path = PathUtils.GetPhysicalPath("App_Data", string.Format("{0}.key", eid));
            if (!File.Exists(file_path))
            {
                res.error = string.Format(this.interfaceJsonError, this.getSupplierCharge, this.errornoeidfile);
                return res;
            }
            OpenAccessHelper xtOpen = new OpenAccessHelper(eid, file_path,KDConfiguration.Current.YunZhiJiaPathUrl);
            // suppliersCode is forwarded as given, with no local validation, so an empty value
            // still reaches the remote call.
            string messageResult = xtOpen.GetSupplierCharge(suppliersCode, time);
            if (string.IsNullOrEmpty(messageResult))
            {
                res.error = string.Format(this.interfaceJsonError, this.getSupplierCharge, messageResult);
                return res;
            }
            SupplierChargeResult result ;
            try
            {
                // Follows the same pass-through and error handling as GetAllSupplier, typed as
                // SupplierChargeResult.
                result = Newtonsoft.Json.JsonConvert.DeserializeObject<SupplierChargeResult>(messageResult);
            }
            catch (Exception ex)
            {
                res.error = string.Format(this.interfaceJsonError, this.getSupplierCharge, ex.Message);
                result = res;
                Logger.Error("SupplierInfoService GetSupplierCharge", ex.Message, ex);
            }
            return result;
        }



        /// <summary>
        /// 获取供应商最新一个联系人信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="suppliersCode">须同步的供应商的编码，不可为空值.多个以逗号（,）分割</param>
        /// <param name="time">上次更新时间.long型.数据变更周期内，该返回结果不变</param>
        /// <returns></returns>
        public SupplierContactResult GetSupplierContact(Context ctx, string eid, string suppliersCode, long time = 0)
        {
            SupplierContactResult res = new SupplierContactResult();
            res.errorCode = interfaceErrorCode;
            res.success = false;
            // Mirrors GetSupplierCharge step for step. It differs only in the remote method, the
            // result type and the operation name used in messages.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(eid))
            {
                DynamicObject systemParam = ServiceFactory.GetSystemParameterService(ctx).Load(ctx, 0, 0, "BOS_XunTongConfig", 0, true);
                if (systemParam != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(systemParam["FEID"]))
                {
                    eid = ObjectUtils.GetString(systemParam["FEID"]);
                }
                else
                {
                    res.error = string.Format(this.interfaceJsonError, this.getSupplierContact, this.errornoeid);
                    return res;
                }
            }
            string file_path = PathUtils.GetPhysicalPath("App_Data", string.Format("{0}.key", eid));
            if (!File.Exists(file_path))
            {
                res.error = string.Format(this.interfaceJsonError, this.getSupplierContact, this.errornoeidfile);
                return res;
            }
            OpenAccessHelper xtOpen = new OpenAccessHelper(eid, file_path, KDConfiguration.Current.YunZhiJiaPathUrl);
            // suppliersCode and time are forwarded unchanged, and time defaults to 0.
            string messageResult = xtOpen.GetSupplierContact(suppliersCode, time);
            if (string.IsNullOrEmpty(messageResult))
            {
                res.error = string.Format(this.interfaceJsonError, this.getSupplierContact, messageResult);
                return res;
            }
            SupplierContactResult result ;
            try
            {
                 result = Newtonsoft.Json.JsonConvert.DeserializeObject<SupplierContactResult>(messageResult);
            }
            catch (Exception ex)
            {
                // A malformed reply is reported with the contact operation name and the parser's
                // message, and it is also logged.
                res.error = string.Format(this.interfaceJsonError, this.getSupplierContact, ex.Message);
                result = res;
                Logger.Error("SupplierInfoService GetSupplierContact", ex.Message, ex);
            }
            return result;
        }
    }
}
