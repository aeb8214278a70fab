/*
 * Declares the storage contract for business-flow tracking, generic over an identifier type
 * constrained to IDbIdentifier<T>. Snapshots are read either from an existing sheet set or from id
 * strings, and they are saved with a time the caller passes in. Tracker rows are read with a map
 * from target table name to sets of long ids. Both tracker rows and flow instances are saved
 * against a DynamicObjectType.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 业务流程追踪的数据库服务接口
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal interface IBusinessFlowTrackerDbService<T> where T : IDbIdentifier<T>
    {
        /// <summary>
        /// 上下文对象
        /// </summary>
        Context Cxt { get; set; }

        Sheets<T> ReadSnapshot(Context ctx, Sheets<T> sheets);

        Sheets<T> ReadSnapshot(Context ctx, IEnumerable<string> ids);

        void SaveSnapshot(Sheets<T> sheets, DateTime now);

        BusinessFlowInstanceCollection ReadBusinessFlowInstances(Context context, BusinessFlowInstanceType dt, List<string> masterIds, List<T> ids, BusinessFlowInstanceCollection BFNewInstCollection, BusinessFlowTrackerCollection BfTackerCollection);

        long ReadRouteCount(Context context, string[] masterIds);

        BusinessFlowTrackerCollection ReadBusinessFlowTrackerRows(Context context, DynamicObjectType dt, Dictionary<string, HashSet<long>> dctTargetTableAndIds);

        void SaveBusinessFlowTrackerRows(Context ctx, DynamicObjectType dt, BusinessFlowTrackerCollection rows);

        void SaveBusinessFlowInstances(Context ctx, DynamicObjectType dt, BusinessFlowInstanceCollection instances);
    }
}
