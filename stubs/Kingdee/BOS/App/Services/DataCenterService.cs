// Stand-in for the platform's data-centre service (Kingdee.BOS.Contracts.IDataCenterService): one data centre, the database of the
// connection string; product facts from the Context and the (absent) licence: no registration, not public cloud.
namespace Kingdee.BOS.App.Services
{
    using System;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.DataCenterInfo;
    using Kingdee.BOS.ProductModel;
    using Npgsql;

    public class DataCenterService : IDataCenterService
    {
        // No separate management centre here: the one database serves as it.
        public Context GetManagementDataCenterContext()
        {
            return this.GetDataCenterContextByID(Database().Database);
        }

        public Context GetDataCenterContextByID(string dbId)
        {
            string name = Database().Database;
            if (!string.Equals(dbId, name, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("no data centre " + dbId);
            }
            return new Context { DBId = name, DataCenterName = name };
        }

        public bool IsDeployAsPublicCloud(Context ctx)
        {
            return false;
        }

        public string GetProductCustomName(Context ctx)
        {
            return ctx.CustomName;
        }

        public KDSimpleProduct GetSimpleProductInfo(Context ctx)
        {
            return new KDSimpleProduct();
        }

        public KDProduct GetProductModel(Context ctx)
        {
            return new KDProduct();
        }

        // No licence to read product facts from.
        public void GetDataCenterProductInfo(Context ctx)
        {
        }

        public string GetProductVersion(Context ctx)
        {
            return System.Reflection.Assembly.Load("Kingdee.BOS.App.Core").GetName().Version.ToString();
        }

        public IDataCenterInfo GetBusinessDataCenterInfo(string dbId)
        {
            NpgsqlConnectionStringBuilder db = Database();
            return new OracleDataCenterInfo
            {
                Id = db.Database,
                DatabaseType = DatabaseType.PostgreSQL,
                ServerInstance = db.Host,
                User = db.Username,
                Password = db.Password
            };
        }

        private static NpgsqlConnectionStringBuilder Database()
        {
            return new NpgsqlConnectionStringBuilder(DBUtils.ConnectionString);
        }
    }
}
