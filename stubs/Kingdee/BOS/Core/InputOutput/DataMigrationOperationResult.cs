// Stand-in for the platform's Kingdee.BOS.Core.InputOutput.DataMigrationOperationResult: the result of a data import or upgrade, with its counts and failed rows.
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.InputOutput
{
    public class DataMigrationOperationResult : OperationResult
    {
        public DataMigrationOperationResult(int totalRecord, int successRecord, int failRecord)
        {
            this.TotalRecord = totalRecord;
            this.SuccessRecord = successRecord;
            this.FailRecord = failRecord;
            this.ErrorRecords = new List<DataMigrationOperate>();
        }

        public int TotalRecord { get; set; }

        public int SuccessRecord { get; set; }

        public int FailRecord { get; set; }

        public string Description { get; set; }

        public List<DataMigrationOperate> ErrorRecords { get; private set; }
    }
}
