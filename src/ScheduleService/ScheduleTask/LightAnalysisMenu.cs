/*
 * Schedule task that builds a JSON request from the user name, the locale LCID and the cloud data
 * URL given by LightAnalysisService. It sends the request as a Qing data-service call to the
 * preset theme path, and a failure is only logged.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.ScheduleService.ScheduleTask
{
    /// <summary>
    /// LightAnalysisMenu
    /// </summary>
    public class LightAnalysisMenu : IScheduleService
    {
        #region Run
        /// <summary>
        /// 调度Run方法
        /// </summary>
        /// <param name="ctx">Context</param>
        /// <param name="schedule">Schedule</param>
        public void Run(Context ctx, Schedule schedule)
        {
            JSONObject jsonParam = new JSONObject();
            jsonParam["userName"] = ctx.UserName;
            // UserLocale is dereferenced without a null check, so a context without a locale
            // throws here.
            jsonParam["lcid"] = ctx.UserLocale.LCID;
            var service = new LightAnalysisService();
            var dataUrl = service.GetCloudDataUrl(ctx);
            jsonParam["serverUrl"] = dataUrl;
            ResultInfo result = new CommonDataService().GetEntryDataAsyn(ctx, jsonParam.ToString(), DataServiceType.Qing,  "/bos/qing/theme/preset.do");
            if (!result.Successful)
            {
                Logger.Info("LightAnalysisMenu", "LightAnalysisMenu" + result.Message);
            }
        }
        #endregion
    }
}
