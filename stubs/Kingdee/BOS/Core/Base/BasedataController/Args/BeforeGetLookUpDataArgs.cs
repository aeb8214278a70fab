// Stand-in for the platform's Kingdee.BOS.Core.Base.BasedataController.Args.BeforeGetLookUpDataArgs: the filter of a base-data query, as a look-up field may change it.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.QueryElement;

namespace Kingdee.BOS.Core.Base.BasedataController.Args
{
    public class BeforeGetLookUpDataArgs
    {
        public Context Context { get; set; }

        public string FilterClauseString { get; set; }

        public List<EntityTable> SelectTables { get; set; }

        public List<string> UsedFieldKeys { get; set; }

        public Dictionary<string, string> DicTableAlias { get; set; }
    }
}
