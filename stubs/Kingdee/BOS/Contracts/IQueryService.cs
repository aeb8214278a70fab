// Stand-in for the platform's Kingdee.BOS.Contracts.IQueryService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.SqlBuilder;
    using Kingdee.BOS.Orm.DataEntity;
    using System.Collections.Generic;
    using System.Data;

    public interface IQueryService
    {
        QueryObject GetQueryObject(Context ctx, QueryBuilderParemeter para);
        DynamicObjectCollection GetDynamicObjectCollection(Context ctx, QueryBuilderParemeter para, List<SqlParam> paramList = null);
        DynamicObjectCollection GetDynamicObjectCollectionAndQuerySql(Context ctx, QueryBuilderParemeter para, List<SqlParam> paramList, out string querySql);
        DataTable GetDataTable(Context ctx, QueryBuilderParemeter para, List<SqlParam> paramList = null);
        DataTable GetDataTable(Context ctx, QueryBuilderParemeter para, bool isSupportPaging, List<SqlParam> paramList = null);
    }
}
