/*
 * Integer-keyed repository base: CreatePKIds asks the database service for count Int32 values from
 * the sequence tied to TableName and returns them as a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    public abstract class AbstractInt32CacheRepository : AbstractPkIdCacheRepository<Int32>
    {
        public AbstractInt32CacheRepository(Context ctx)
            : base(ctx)
        {

        }

        public override List<int> CreatePKIds(int count)
        {
            return ServiceFactory.GetDBService(this.DBContext).GetSequenceInt32(this.DBContext, TableName, count).ToList();
        }
    }
}
