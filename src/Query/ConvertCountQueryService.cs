/*
 * Counts the rows a conversion query would return. It builds the normal query object from a
 * QueryBuilderParemeter, replaces its select list with COUNT(1), clears ordering and limit, and
 * runs the SQL as a scalar. Both public methods follow the same order: GetQueryObject,
 * ChangeQuerySql, ToSqlQueryString, then merge the parameters. The second method first removes
 * selector reference items from para.SelectItems and restores the original list afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.App.Core.Query
{
    /// <summary>
    /// 智能转换查询计数服务（单据转换）：继承于查询计数服务基类，对查询语句中的字段进行实时替换工作。
    /// </summary>
    public class ConvertCountQueryService : QueryService
    {
        /// <summary>
        /// 修改转换查询语句
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="queryObject">查询实体对象</param>
        /// <param name="paramList"></param>
        protected override void ChangeQuerySql(Context ctx, QueryObject queryObject, List<SqlParam> paramList)
        {
            // The base edits run first, so its select, order-by and limit values are then
            // overwritten here.
            base.ChangeQuerySql(ctx, queryObject, paramList);

            // 替换sql语句中的字段，转换为常量
            if (queryObject != null)
            {
                queryObject.SQLSelect = "COUNT(1)";
                // Ordering has no effect on a count, so it is dropped from the generated SQL.
                queryObject.SQLOrderBy = "";
                queryObject.Limit = 0;  // 计数时，移除LIMIT子句
            }
        }

        /// <summary>
        /// 根据QueryBuilderParemeter对象，获取行数
        /// </summary>
        /// <param name="ctx">关联上下文</param>
        /// <param name="para"></param>
        /// <param name="paramList">包括权限服务无权限数据过滤条件,过滤原单数据条件,过滤下游单据数据条件,过滤重复转换条件,过滤行/单头过滤关系条件</param>
        /// <returns></returns>
        public long GetDataRowCount(Context ctx, QueryBuilderParemeter para, List<SqlParam> paramList = null)
        {
            var queryObject = this.GetQueryObject(ctx, para);
            // This must run after GetQueryObject and before ToSqlQueryString, or the SQL text
            // would still select the real fields.
            this.ChangeQuerySql(ctx, queryObject, paramList);
            var sqlText = queryObject.ToSqlQueryString();

            // Parameters from para.SqlParams come before the caller's paramList, and either may be
            // null.
            var paraList = new List<SqlParam>();
            if (para.SqlParams != null)
            {
                paraList.AddRange(para.SqlParams);
            }
            if (paramList != null)
            {
                paraList.AddRange(paramList);
            }

            // 包括权限服务无权限数据过滤条件,过滤原单数据条件,过滤下游单据数据条件,过滤重复转换条件,过滤行/单头过滤关系条件
            return DBUtils.ExecuteScalar<long>(ctx, sqlText, 0, paraList.ToArray());
        }

        /// <summary>
        /// 根据QueryBuilderParemeter对象，获取行数,查询项为空时会添加引用明细通过精度侦测导致BUG
        /// </summary>
        /// <param name="ctx">关联上下文</param>
        /// <param name="para"></param>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public long GetDataRowCountNoRefItem(Context ctx, QueryBuilderParemeter para, List<SqlParam> paramList = null)
        {
            // The caller's list is kept so the finally block can put it back, even if building or
            // running the query throws.
            var temp = para.SelectItems;
            try
            {
                // 去掉引用对象
                if (para.SelectItems != null)
                {
                    para.SelectItems =
                        para.SelectItems.Where(item => !(item is SelectorRefItemInfo)).
                        ToList();
                    if (para.SelectItems.Count == 0)
                    {
                        // If every item is a reference item, for example three of three, the
                        // filtered list is empty, so the first original item is kept and the query
                        // still has a field.
                        para.SelectItems = temp.Take(1).ToList(); // 只要执行计划，取一个字段就行
                    }
                }
                var queryObject = this.GetQueryObject(ctx, para);
                this.ChangeQuerySql(ctx, queryObject, paramList);
                var sqlText = queryObject.ToSqlQueryString();

                var paraList = new List<SqlParam>();
                if (para.SqlParams != null)
                {
                    paraList.AddRange(para.SqlParams);
                }
                if (paramList != null)
                {
                    paraList.AddRange(paramList);
                }

                // 包括权限服务无权限数据过滤条件,过滤原单数据条件,过滤下游单据数据条件,过滤重复转换条件,过滤行/单头过滤关系条件
                return DBUtils.ExecuteScalar<long>(ctx, sqlText, 0, paraList.ToArray());
            }
            finally
            {
                // Restores the caller's original SelectItems on every exit path.
                para.SelectItems = temp;
            }
        }
    }
}
