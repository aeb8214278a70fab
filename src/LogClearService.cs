/*
 * Looks up the FFileID stored in T_BAS_BackupFile for a given FID.
 */
using System;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core
{
    public class LogClearService : ILogClearService
    {
        public string GetBackupFileId(Context ctx, string id)
        {
            string sql = "select FFileID from T_BAS_BackupFile where FID = @FID";
            // The id is bound as an AnsiString parameter instead of being concatenated into the
            // SQL text.
            SqlParam param = new SqlParam("@FID", KDDbType.AnsiString, id);
            string fileId = DBUtils.ExecuteScalar<string>(ctx, sql, String.Empty, param);
            return fileId;
        }
    }
}
