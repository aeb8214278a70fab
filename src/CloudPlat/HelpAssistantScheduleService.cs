/*
 * A scheduled job syncs help-assistant data from the cloud service into the local database. Run
 * builds one request from the product instance id, DB id, product version and the last stored sync
 * time. It then calls UpdateHelpAssistInfo, which saves the returned data and the new sync time,
 * and then GetNewHelperRed, which processes the red-dot data. Any exception is logged and
 * swallowed, so a failed run leaves the stored sync time unchanged.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.HelpAssistant;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.App.Core.CloudPlat
{
    /// <summary>
    /// 完善智慧助手数据定时服务
    /// </summary>
    public class HelpAssistantScheduleService : IScheduleService
    {
        /// <summary>
        /// The key under which the last sync time is stored as a user parameter. It is saved and
        /// loaded with user id -1.
        /// </summary>
        const string type = "HelpAssistantLastTime";
        string syncStartTime;
        public void Run(Context ctx, Schedule schedule)
        {
            try
            {
                var request = new HelpAssistantRequestInfo();               
                var productModelContainer = VerificationHelper.ProductModelContainerFactory.TryGetCurrent(ctx);
                var versionSetService = ServiceHelper.GetService<IDataCenterService>();
                request.Prod_inst_code = productModelContainer.KDProduct.K3CloudProductInstanceID;
                request.DBId = ctx.DBId;
                request.VersionId = versionSetService.GetProductVersion(ctx);
                request.IncreDate = GetLastTime(ctx);
                UpdateHelpAssistInfo(ctx, request);
                GetNewHelperRed(ctx, request);
            }
            catch (Exception e)
            {
                Logger.Error("BOS HelpAssistScheduleService Error:", e.Message, e);
            }
        }
        void UpdateHelpAssistInfo(Context ctx, HelpAssistantRequestInfo request)
        {
            // The time is captured before the remote call. Data changed while the call is running
            // is then picked up again by the next incremental request rather than skipped.
            syncStartTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var result = new CloudPlatService().UpdateHelpAssistInfo(ctx, request);
            if (result.code == 200)
            {
                HelpAssistantHelper.SaveHelpAssistantInfo(ctx, result.data);
                SaveConfig(ctx);
            }
            else
            {
                Logger.Debug("BOS UpdateHelpAssistInfo result false:", result.message);
            }
        }

        void GetNewHelperRed(Context ctx, HelpAssistantRequestInfo request)
        {
            var result = new CloudPlatService().GetNewHelperRed(ctx,request);
            if (result.code==200)
            {
                HelpAssistantHelper.GetNewHelperRed(ctx, result.data);
            }
            else
            {
                Logger.Debug("BOS GetNewHelperRed result false:", result.message);
            }
        }
        void SaveConfig(Context ctx)
        {
            LastSyncConfig config = new LastSyncConfig();
            // The time is saved only after a code 200 response has been stored. A failed update
            // keeps the previous value, so the same increment is requested again.
            config.SyncTime = syncStartTime ?? System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var userParam = KDObjectConverter.SerializeObject(config);
            new UserParameterService().Save(ctx, type, -1, userParam, "UserParameter", true);
        }
        string GetLastTime(Context ctx)
        {
            var result = string.Empty;
            var userParam = new UserParameterService().Load(ctx, type, -1, "UserParameter");
            // Stored values may be wrapped in, or consist only of, Root tags. Stripping them
            // leaves just the serialized config, or an empty string when nothing was saved yet,
            // and in that case an empty IncreDate is sent.
            userParam = userParam.Replace("<Root>", "").Replace("</Root>", "").Replace("<Root/>", "").Replace("<Root />", "").Trim();
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(userParam)) return result;//兼容旧数据

            var configObject = KDObjectConverter.DeserializeObject<LastSyncConfig>(userParam);
            if (configObject == null) return result;
            result = configObject.SyncTime;
            return result;
        }

        public class LastSyncConfig
        {
            /// <summary>
            /// 智慧助手同步到本地DB的最后一条数据修改时间
            /// </summary>
            public string SyncTime { get; set; }
        }
    }
}
