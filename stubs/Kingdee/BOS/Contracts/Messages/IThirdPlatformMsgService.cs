// Stand-in for the platform's Kingdee.BOS.Contracts.Messages.IThirdPlatformMsgService: sends to third platforms and reads their message log; implemented by this library's ThirdPlatformMsgService.
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.ThirdSystem;
using Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Contracts.Messages
{
    public interface IThirdPlatformMsgService
    {
        List<LogInfo> GetLogInfosByWhereSql(Context ctx, string whereSql);

        void MappingChangeTodoRealReceiversLogInfo(Context ctx, List<LogInfo> logInfos);

        void RepeatSendMessage(Context ctx, LogInfo logInfo, JSONObject option);

        List<ThirdSysUserInfo> MappingRepeatSendMsgReceivers(LogInfo logInfo);

        void UpdateTaskMessageStatusWithThirdSysUserInfo(Context ctx, string msgSource, List<ThirdSysUserInfo> receivers, string bizId, JSONObject option, string source);
    }
}
