// Stand-in for the platform's Kingdee.BOS.Contracts.ILogService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts
{
    using System.Collections.Generic;
    using Kingdee.BOS.Core.Log;

    public interface ILogService
    {
        void WriteLog(Context ctx, LogObject logObject);

        void BatchWriteLog(Context ctx, List<LogObject> logObjects);
    }
}
