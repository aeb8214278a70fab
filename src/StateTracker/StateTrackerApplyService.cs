/*
 * Exposes the state-tracker apply operations as a service. Each method builds a new
 * StateTrackerApply for the given context and business info and hands it the data entities for
 * delete, save, audit, unaudit, cancel or uncancel. No tracker instance is kept between calls, so
 * each call starts fresh.
 */
using Kingdee.BOS.Contracts.StateTracker;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.StateTracker
{
    /// <summary>
    /// 状态跟踪申请处理接口服务
    /// </summary>
    public class StateTrackerApplyService : IStateTrackerApplyService
    {
        public void Delete(Context ctx, DynamicObject[] dataEntities, BusinessInfo info)
        {
            StateTrackerApply tracker = new StateTrackerApply(ctx, info);
            tracker.Delete(dataEntities);
        }

        public void Save(Context ctx, DynamicObject[] dataEntities, BusinessInfo info)
        {
            StateTrackerApply tracker = new StateTrackerApply(ctx, info);
            tracker.Save(dataEntities);
        }

        public void SaveWithBatchWriteBack(Context ctx, DynamicObject[] dataEntities, BusinessInfo info)
        {
            StateTrackerApply tracker = new StateTrackerApply(ctx, info);
            // This method differs from Save above only in calling NewSave instead of Save.
            tracker.NewSave(dataEntities);
        }

        public void Audit(Context ctx, DynamicObject[] dataEntities, BusinessInfo info)
        {
            StateTrackerApply tracker = new StateTrackerApply(ctx, info);
            tracker.Audit(dataEntities);
        }

        public void UnAudit(Context ctx, DynamicObject[] dataEntities, BusinessInfo info)
        {
            StateTrackerApply tracker = new StateTrackerApply(ctx, info);
            tracker.UnAudit(dataEntities);
        }

        public void Cancel(Context ctx, DynamicObject[] dataEntities, BusinessInfo info)
        {
            StateTrackerApply tracker = new StateTrackerApply(ctx, info);
            tracker.Cancel(dataEntities);
        }

        public void UnCancel(Context ctx, DynamicObject[] dataEntities, BusinessInfo info)
        {
            StateTrackerApply tracker = new StateTrackerApply(ctx, info);
            tracker.UnCancel(dataEntities);
        }
    }
}
