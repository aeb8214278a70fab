// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.ReadInstDatasWithHisArgs: what to read of the flow instances (current and archived) around some rows of a table: the ids, or a temporary table holding them.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class ReadInstDatasWithHisArgs
    {
        public ReadInstDatasWithHisArgs(string tableNumber, long[] entityIds)
        {
            this.TableNumber = tableNumber;
            this.EntityIds = entityIds;
        }

        public ReadInstDatasWithHisArgs(string tableNumber, string idsTempTableName)
        {
            this.TableNumber = tableNumber;
            this.IdsTempTableName = idsTempTableName;
        }

        public string TableNumber { get; set; }

        public long[] EntityIds { get; set; }

        public string IdsTempTableName { get; set; }

        public string FormId { get; set; }

        public string EntityKey { get; set; }

        public bool SearchByFormId { get; set; }

        public bool IsGetInst { get; set; }

        public bool IsGetEntry { get; set; }

        public bool IsGetAmount { get; set; }
    }
}
