// Stand-in for the platform's Kingdee.BOS.Contracts.IMetadataCheckService, a service contract of this library.
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.BosCheck.Dto;

namespace Kingdee.BOS.Contracts
{
    public interface IMetadataCheckService
    {
        ResponseDto BeginCheck(Context ctx, MetadataCheckSettings checkSettings);

        ResponseDto StopCheck(Context ctx, string taskId);

        BosCheckResultResponseDto GetTaskProgress(Context ctx, string taskId, string[] checkResultTypes = null);

        BosCheckResultDetailResponseDto GetCheckResultDetail(Context ctx, string taskId, string taskEntryId = "", string[] checkResultTypes = null);

        AutoRepairResponseDto AutoRepair(Context ctx, string taskId, string[] taskDetailIds = null);
    }
}
