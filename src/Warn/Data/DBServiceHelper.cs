/*
 * Static loaders for the warning code. One runs a list query through the SQL builder, one reads
 * entities by primary key through an ORM data manager, and one fetches report data from the system
 * report service. The two entity loaders can follow up with LoadReferenceObject so that objects
 * referenced by the returned rows are loaded as well.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    public class DBServiceHelper
    {
        public static DynamicObject[] LoadDynamicObjectData(Context ctx, QueryInfo queryInfo, SqlBuilderParameter sqlBuilderParameter)
        {
            var dbs = ServiceHelper.GetService<IDBService>();
            // The builder produces both the SQL text and the DynamicObjectType; that same type
            // drives ExecuteDynamicObject and the reference load, so rows and references share one
            // schema.
            var sqlBuilder = new ListSqlBuilderDT(ctx, queryInfo, sqlBuilderParameter, "");
            var sql = sqlBuilder.BuildSqlForQuery();
            var dynamicObjectCollection = dbs.ExecuteDynamicObject(ctx, sql, sqlBuilder.DynamicObjectType).ToArray();
            dbs.LoadReferenceObject(ctx, dynamicObjectCollection, sqlBuilder.DynamicObjectType, false);
            return dynamicObjectCollection;
        }

        /// <summary>
        /// 根据主键 加载数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="pkArray"></param>
        /// <param name="type"></param>
        /// <param name="loadReferenceData"></param>
        /// <returns></returns>
        public static DynamicObject[] Load(Context ctx, object[] pkArray, DynamicObjectType type, bool loadReferenceData = false)
        {
            IDbDriver dbDriver = new Kingdee.BOS.App.Data.OLEDbDriver(ctx);
            IDataManager dataManager = DataManagerUtils.GetDataManager((IDataEntityType)type, dbDriver, null);
            // Duplicate keys are removed before the read, so {1, 1, 2} asks for two objects; a
            // null pkArray makes Distinct throw ArgumentNullException.
            object[] distinctPkValues = pkArray.Distinct<object>().ToArray<object>();
            DynamicObject[] dataObjects = DataManagerUtils.ToArray<DynamicObject>(dataManager.Read(distinctPkValues, null));
            // Reference loading is opt-in here, unlike LoadDynamicObjectData, which always
            // performs it.
            if (loadReferenceData)
            {
                ServiceHelper.GetService<IDBService>().LoadReferenceObject(ctx, dataObjects, type, false);
            }
            return dataObjects;
        }


        public static DataTable LoadReportData(Context ctx, BusinessInfo info, RptParams filter)
        {
            return ServiceHelper.GetService<ISysReportService>().GetData(ctx, info, filter, true);
        }
    }
}
