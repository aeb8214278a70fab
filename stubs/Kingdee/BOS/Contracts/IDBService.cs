// Stand-in for the platform's Kingdee.BOS.Contracts.IDBService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public interface IDBService
    {
        int ExecuteBatch(Context ctx, List<string> sqlArray);
        int ExecuteWithTime(Context ctx, string strSQL, IEnumerable<SqlParam> paramList, int commandTimeout);
        IDataReader ExecuteReader(Context ctx, string strSQL);
        IDataReader ExecuteReader(Context ctx, string strSQL, List<SqlParam> list);
        DataSet ExecuteDataSet(Context ctx, string strSQL);
        DataSet ExecuteDataSet(Context ctx, string strSQL, List<SqlParam> paramList);
        DataSet ExecuteDataSet(Context ctx, List<string> sqlArray, string[] tableNames);
        int Execute(Context ctx, string strSQL);
        int Execute(Context ctx, string strSQL, List<SqlParam> paramList);
        DynamicObjectCollection ExecuteDynamicObject(Context ctx, string strSQL, IDataEntityType dt = null, IDictionary<string, Type> propertyTypeMaps = null, CommandType cmdType = CommandType.Text, params SqlParam[] paramList);
        void BulkInserts(Context ctx, string InsertstrSql, string CreateSql, DataTable dt);
        int[] GetSequenceInt32(Context ctx, string key, int count);
        IEnumerable<long> GetSequenceInt64(Context ctx, string key, int count);
        string[] GetSequenceString(int count);
        bool IsExistTable(Context ctx, string tableName);
        string CreateTemporaryTableName(Context ctx);
        string[] CreateTemporaryTableName(Context ctx, int count);
        Dictionary<string, string> CreateTemporaryTableName(Context ctx, string[] prefixItems, bool prefixAsTableName = false);
        bool DeleteTemporaryTableName(Context ctx, string[] tablenames);
        void LoadReferenceObject(Context ctx, DynamicObject[] dataEntities, DynamicObjectType dt, bool bLoadOnlyDbProperty = false);
        bool IsExistTableField(Context ctx, string tableName, string fieldName);
    }
}
