// Stand-in for the platform's Kingdee.BOS.Orm.DataEntityWalkerEventArgs: one level visited by OrmUtils.DataEntityWalker.
using System.Collections.Generic;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm
{
    public class DataEntityWalkerEventArgs
    {
        public DataEntityWalkerEventArgs(IEnumerable<object> dataEntities, IDataEntityType dataEntityType, int level)
        {
            this.DataEntities = dataEntities;
            this.DataEntityType = dataEntityType;
            this.Level = level;
        }

        public IEnumerable<object> DataEntities { get; private set; }

        public IDataEntityType DataEntityType { get; private set; }

        public int Level { get; private set; }
    }
}
