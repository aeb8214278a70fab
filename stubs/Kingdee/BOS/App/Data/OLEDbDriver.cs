// Stand-in for the platform's Kingdee.BOS.App.Data.OLEDbDriver: the database driver of a Context, for the ORM data managers.
using Kingdee.BOS.Orm.Drivers;

namespace Kingdee.BOS.App.Data
{
    public class OLEDbDriver : IDbDriver
    {
        public OLEDbDriver(Context ctx)
        {
            this.Context = ctx;
        }

        public Context Context { get; private set; }

        public static IOrmTransaction CreateOrmTransaction(Context ctx)
        {
            return new OrmTransaction();
        }
    }
}
