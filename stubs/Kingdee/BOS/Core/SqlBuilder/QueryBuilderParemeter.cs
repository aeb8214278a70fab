// Stand-in for the platform's Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter: what a query over a form's data selects, filters and orders.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class QueryBuilderParemeter
    {
        public enum JoinOption
        {
            LeftJoin,
            Inner,
            InnerJoin = Inner,
            RightJoin
        }

        private Dictionary<string, JoinOption> _tableJoinOptions = new Dictionary<string, JoinOption>(StringComparer.OrdinalIgnoreCase);

        public QueryBuilderParemeter()
        {
            this.SelectItems = new List<SelectorItemInfo>();
            this.SqlParams = new List<SqlParam>();
            this.ExtJoinTables = new List<ExtJoinTableDescription>();
            this.IsolationOrgList = new List<long>();
            this.CustomParams = new Dictionary<string, object>();
        }

        public string FormId { get; set; }

        public string ParentFormId { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public FormMetadata FormMetaData { get; set; }

        public string TableName { get; set; }

        public List<SelectorItemInfo> SelectItems { get; set; }

        public string FilterClauseWihtKey { get; set; }

        public string OrderByClauseWihtKey { get; set; }

        public List<SqlParam> SqlParams { get; set; }

        public List<ExtJoinTableDescription> ExtJoinTables { get; set; }

        public Dictionary<string, string> ReplaceTables { get; set; }

        public List<long> IsolationOrgList { get; set; }

        public Dictionary<string, object> CustomParams { get; set; }

        public Dictionary<string, Type> DynamicRegisterKeys { get; set; }

        public bool DynamicRegister { get; set; }

        public string PermissionItemId { get; set; }

        public bool RequiresDataPermission { get; set; }

        public bool IsLookUp { get; set; }

        public bool IsShowApproved { get; set; }

        public bool IsShowUsed { get; set; }

        public bool IsDistincted { get; set; }

        public bool IsParallelQeury { get; set; }

        public bool IsSupportSqlParam { get; set; }

        public bool ExpParselimit { get; set; }

        public bool BuildBDSqlFromLimit { get; set; }

        public int TopRowCount { get; set; }

        public int StartRow { get; set; }

        public int Limit { get; set; }

        public void SetTableJoinOption(string tableName, JoinOption option)
        {
            this._tableJoinOptions[tableName] = option;
        }

        // A table with no option set joins with LEFT JOIN.
        public JoinOption GetTableJoinOption(string tableName)
        {
            JoinOption option;
            return tableName != null && this._tableJoinOptions.TryGetValue(tableName, out option) ? option : JoinOption.LeftJoin;
        }
    }
}
