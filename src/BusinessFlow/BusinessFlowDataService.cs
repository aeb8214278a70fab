/*
 * Implements the business flow data service contract. Each call creates a fresh reader, writer or
 * repository with the caller's context and forwards the arguments unchanged. Queries go to
 * BusinessFlowDataReader, history-table reads and push checks to BFHisDataRepository, and version
 * changes, pushes and backups to BusinessFlowDataWriter. Table definitions come from
 * BusinessFlowMetadataReader. No state is kept between calls.
 */
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow.ServiceArgs;
using Kingdee.BOS.Core.DynamicForm;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    public class BusinessFlowDataService : IBusinessFlowDataService
    {
        public BuildBFTrackerTempTableResult BuildBFTrackerTempTable(Kingdee.BOS.Context ctx, BuildBFTrackerTempTableArgs args)
        {
            // Constructing any reader also ensures the shared formal instance type is built.
            BusinessFlowDataReader reader = new BusinessFlowDataReader(ctx);
            return reader.BuildBFTrackerTempTable(args);
        }

        public ReadInstDatasWithHisResult LoadInstDatasWithHis(Kingdee.BOS.Context ctx, ReadInstDatasWithHisArgs args)
        {
            BFHisDataRepository repository = new BFHisDataRepository(ctx);
            // Returns the repository result as is, including its temp table names; dropping those
            // tables is left to the caller.
            return repository.ReadInstDatasWithHis(args);
        }

        public BusinessFlowInstanceCollection LoadInstancesByEntityId(Kingdee.BOS.Context ctx, LoadInstancesByEntityIdArgs args)
        {
            BusinessFlowDataReader reader = new BusinessFlowDataReader(ctx);
            return reader.LoadInstancesByEntityId(args);
        }

        public BusinessFlowInstanceCollection LoadSubFlowInstance(Kingdee.BOS.Context ctx, string flowVersionId, string fSourceId)
        {
            BusinessFlowDataReader reader = new BusinessFlowDataReader(ctx);
            return reader.LoadSubFlowInstance(flowVersionId, fSourceId);
        }

        public bool IsPush(Kingdee.BOS.Context ctx, IsPushArgs args)
        {
            BusinessFlowDataReader reader = new BusinessFlowDataReader(ctx);
            return reader.IsPush(args);
        }

        public ChangeInstancesVersionResult ChangeInstancesVersion(Kingdee.BOS.Context ctx, ChangeInstancesVersionArgs args)
        {
            BusinessFlowDataWriter writer = new BusinessFlowDataWriter(ctx);
            return writer.ChangeInstancesVersion(args);
        }

        public IOperationResult PushBusinessFlow(Kingdee.BOS.Context ctx, PushBusinessFlowArgs args)
        {
            BusinessFlowDataWriter writer = new BusinessFlowDataWriter(ctx);
            return writer.PushBusinessFlow(args);
        }

        /// <summary>
        /// Backup here goes through the writer, while the scheduled job calls
        /// BFHisDataRepository.BackUpBFInstance directly.
        /// </summary>
        public void BackUpInstance(Kingdee.BOS.Context ctx)
        {
            BusinessFlowDataWriter writer = new BusinessFlowDataWriter(ctx);
            writer.BackUpInstance();
        }

        /// <summary>
        /// exceptTargetTbNames defaults to null and is forwarded as given, so the repository
        /// decides what a null means.
        /// </summary>
        public List<long> BillIsPush(Kingdee.BOS.Context ctx, string formId, string refParentEnityKey, Dictionary<long, List<long>> billIdEntryIds, Dictionary<string, int> exceptTargetTbNames = null)
        {
            BFHisDataRepository repository = new BFHisDataRepository(ctx);
            return repository.BillIsPush(formId, refParentEnityKey, billIdEntryIds, exceptTargetTbNames);
        }

        public Dictionary<string, List<long>> GetTrackNodes(Kingdee.BOS.Context ctx, Dictionary<TableDefine, List<long>> dicTableDefineIds, bool isTrackDown)
        {
            BFHisDataRepository repository = new BFHisDataRepository(ctx);
            return repository.GetTrackNodes(dicTableDefineIds, isTrackDown);
        }

        public TableDefine GetExistTableDefinition(Kingdee.BOS.Context ctx, string formId, string entityKey)
        {
            BusinessFlowMetadataReader metaProvider = new BusinessFlowMetadataReader(ctx);
            // Passes false as the reader's own lookups do, so this returns the same definition
            // that instance loading and push checks rely on.
            return metaProvider.GetTableDefine(formId, entityKey, false);
        }
    }
}
