/*
 * Forwards business-flow tracking requests to worker objects built fresh on each call, so the
 * service keeps no state between calls. Delete, save, audit, unaudit, cancel and uncancel each
 * wrap the context, form metadata and operation options in a BusinessFlowTrackerApply and hand it
 * the data entities. The obsolete snapshot methods and the sheet upgrade methods open an
 * OLEDbDriver on the context and wrap it in a BusinessFlowTrackerDbService typed on Id. Breaking a
 * flow goes to BreakBusinessFlowService.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// The class has no fields, so one instance can serve any number of calls, and every call
    /// builds its own collaborators.
    /// </summary>
    public class BusinessFlowTrackerService : IBusinessFlowTrackerService
    {
        public void Delete(Context ctx, DynamicObject[] dataEntities, BusinessInfo info, OperateOption option)
        {
            // The apply object is bound to this context, metadata and option only for this single
            // operation, so different forms can call the same instance.
            BusinessFlowTrackerApply application = new BusinessFlowTrackerApply(ctx, info, option);
            // The literal is the operation name for the apply object. Save and Audit pass their
            // own names, while UnAudit, Cancel and UnCancel pass none.
            application.Delete(dataEntities, "Delete");
        }

        public void Save(Context ctx, DynamicObject[] dataEntities, BusinessInfo info, OperateOption option)
        {
            BusinessFlowTrackerApply application = new BusinessFlowTrackerApply(ctx, info, option);
            application.Save(dataEntities, "Save");
        }

        public void Audit(Context ctx, DynamicObject[] dataEntities, BusinessInfo info, OperateOption option)
        {
            BusinessFlowTrackerApply application = new BusinessFlowTrackerApply(ctx, info, option);
            application.Audit(dataEntities, "Audit");
        }

        /// <summary>
        /// Same construction as above, but the apply method takes only the entities and no
        /// operation name.
        /// </summary>
        public void UnAudit(Context ctx, DynamicObject[] dataEntities, BusinessInfo info, OperateOption option)
        {
            BusinessFlowTrackerApply application = new BusinessFlowTrackerApply(ctx, info, option);
            application.UnAudit(dataEntities);
        }
        public void Cancel(Context ctx, DynamicObject[] dataEntities, BusinessInfo info, OperateOption option)
        {
            BusinessFlowTrackerApply application = new BusinessFlowTrackerApply(ctx, info, option);
            application.Cancel(dataEntities);
        }

        public void UnCancel(Context ctx, DynamicObject[] dataEntities, BusinessInfo info, OperateOption option)
        {
            BusinessFlowTrackerApply application = new BusinessFlowTrackerApply(ctx, info, option);
            application.UnCancel(dataEntities);
        }

        [Obsolete("此方法为反写记录升级老方法")]
        public List<string> GetSnapShotFCIDByFormId(Context ctx, string formId)
        {
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            // Cxt is set in the initializer so the db service has the context. ReadSnapshot below
            // still receives ctx as an argument as well.
            BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> dbService = new BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>(dbDriver) { Cxt = ctx };
            return dbService.GetSnapShotFCIDByFormId(formId);
        }

        [Obsolete("此方法为反写记录升级老方法")]
        public int GetSnapShotCountByFormId(Context ctx, string formId)
        {
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> dbService = new BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>(dbDriver) { Cxt = ctx };
            return dbService.GetSnapShotCountByFormId(formId);
        }

        [Obsolete("此方法为反写记录升级老方法")]
        public Sheets<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> ReadSnapshot(Context ctx, IEnumerable<string> ids)
        {
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> dbService = new BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>(dbDriver) { Cxt = ctx };
            return dbService.ReadSnapshot(ctx, ids);
        }

        [Obsolete("此方法为反写记录升级老方法")]
        public void SaveSnapshot(Context ctx, Sheets<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> sheets, DateTime now)
        {
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> dbService = new BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>(dbDriver) { Cxt = ctx };
            // The timestamp comes from the caller rather than the clock, so a batch of saves can
            // share one time value.
            dbService.SaveSnapshot(sheets, now);
        }

        [Obsolete("此方法为反写记录升级老方法")]
        public void UpgradeSnapshot(Context ctx, string fcid)
        {
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> dbService = new BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>(dbDriver) { Cxt = ctx };
            // ReadSnapshot1 loads the stored snapshot for one fcid. It is then upgraded in place,
            // stamped with the local clock at that moment.
            var old = dbService.ReadSnapshot1(ctx, fcid);
            dbService.UpgradeSnapshot(old, DateTime.Now);
        }

        public void UpgateSheet(Context ctx, int everyUpgrateCount, int threadCount)
        {
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            // Unlike the snapshot methods, Cxt is not assigned here. The context reaches the db
            // service through the method argument instead.
            BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> dbService = new BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>(dbDriver);
            // The batch size and thread count are passed through unchanged. Any splitting of work
            // or threading happens inside the db service.
            dbService.UpgateSheet(ctx, everyUpgrateCount, threadCount);
        }

        public int GetUpgrateTotalCount(Context ctx)
        {
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id> dbService = new BusinessFlowTrackerDbService<Kingdee.BOS.BusinessEntity.BusinessFlow.Id>(dbDriver);
            // Works with UpgateSheet to report how many records the upgrade covers, using the same
            // driver and service setup.
            return dbService.GetUpgrateTotalCount(ctx);
        }

        public BreakFlowResult BreakBusinessFlow(Context ctx, BreakFlowData data)
        {
            // A new breaker is created per call, and its result is returned to the caller
            // unchanged.
            Kingdee.BOS.App.Core.BusinessFlow.BreakBusinessFlowService breaker = new Kingdee.BOS.App.Core.BusinessFlow.BreakBusinessFlowService();
            return breaker.BreakBusinessFlow(ctx, data);
        }
    }
}
