// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnObjectDataCollection: the rows an alert plan found.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Warn.Message
{
    public abstract class WarnObjectDataCollection
    {
        public abstract IEnumerable<WarnRowData> Rows { get; }

        public int Count
        {
            get { return this.Rows.Count(); }
        }

        public IEnumerable<WarnRowData> GetRows()
        {
            return this.Rows;
        }

        public abstract List<string> GetFields();
    }
}
