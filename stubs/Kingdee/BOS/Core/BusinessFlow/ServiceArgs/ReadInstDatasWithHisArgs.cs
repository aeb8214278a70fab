// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.ReadInstDatasWithHisArgs: what to read of the flow instances (current and archived) around some rows of a table: the ids, or a temporary table holding them.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class ReadInstDatasWithHisArgs
    {
        // The constructor a request's JSON fills (table number and ids); the temporary table name is set as a property.
        [JsonConstructor]
        public ReadInstDatasWithHisArgs(string tableNumber, long[] entityIds)
            : this()
        {
            this.TableNumber = tableNumber;
            this.EntityIds = entityIds;
        }

        // Callers read the instance, entry and amount tables unless they switch one off (IsGetAmount = false), so all three are read by default.
        private ReadInstDatasWithHisArgs()
        {
            this.IsGetInst = this.IsGetEntry = this.IsGetAmount = true;
        }

        public ReadInstDatasWithHisArgs(string tableNumber, string idsTempTableName)
            : this()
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
