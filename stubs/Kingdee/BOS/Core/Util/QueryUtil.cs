// Stand-in for the platform's Kingdee.BOS.Core.Util.QueryUtil: filters a query by a list of keys, the keys going to the database as one array parameter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Util
{
    public static class QueryUtil
    {
        // A table of the keys (one column FID) to join on, or a condition on the key.
        public static Tuple<string, SqlParam> GetFilterByPkName(string pkName, IEnumerable ids, bool isTable)
        {
            SqlParam param = KeysParam(pkName, ids);
            return Tuple.Create(isTable ? "(SELECT UNNEST(" + param.Name + ") AS FID)" : pkName + " = ANY(" + param.Name + ")", param);
        }

        // A condition that the key is none of the keys.
        public static Tuple<string, SqlParam> GetNoFilterByPkName(string pkName, IEnumerable ids, bool isTable)
        {
            SqlParam param = KeysParam(pkName, ids);
            return Tuple.Create("NOT (" + pkName + " = ANY(" + param.Name + "))", param);
        }

        // The query kept to the rows whose key is one of the keys.
        public static Tuple<string, List<SqlParam>> GetSqlWithPKFilter(string sql, string pkName, IEnumerable ids, bool isTable)
        {
            SqlParam param = KeysParam(pkName, ids);
            string joiner = sql.IndexOf(" WHERE ", StringComparison.OrdinalIgnoreCase) >= 0 ? " AND " : " WHERE ";
            return Tuple.Create(sql + joiner + pkName + " = ANY(" + param.Name + ")", new List<SqlParam> { param });
        }

        // Keeps the query to the rows whose field is one of the keys, beside the filter it already has.
        public static void AddFilter(Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter para, string fieldKey, IEnumerable ids)
        {
            SqlParam param = KeysParam(fieldKey, ids);
            string filter = fieldKey + " = ANY(" + param.Name + ")";
            para.FilterClauseWihtKey = string.IsNullOrWhiteSpace(para.FilterClauseWihtKey) ? filter : "(" + para.FilterClauseWihtKey + ") AND " + filter;
            if (para.SqlParams == null)
            {
                para.SqlParams = new List<SqlParam>();
            }
            para.SqlParams.Add(param);
        }

        // A query of the given fields of the rows whose key is one of the keys.
        public static Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter BuilderQueryParam(string pkName, List<long> pkIds, List<string> fieldKeys)
        {
            var para = new Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter();
            para.SelectItems = Kingdee.BOS.Core.Metadata.SelectorItemInfo.CreateItems(new[] { pkName }.Concat(fieldKeys ?? new List<string>()).Distinct().ToArray());
            AddFilter(para, pkName, pkIds);
            return para;
        }

        private static SqlParam KeysParam(string pkName, IEnumerable ids)
        {
            List<object> keys = ids == null ? new List<object>() : ids.Cast<object>().ToList();
            bool numeric = keys.Count > 0 && keys.All(k => k is long || k is int || k is short || k is decimal);
            string name = "@PK_" + pkName.Replace(".", "_");
            return new SqlParam(name, numeric ? KDDbType.udt_inttable : KDDbType.udt_varchartable, keys.ToArray());
        }
    }
}
