/*
 * Turns a parameter object (selected items, filter and order-by text, paging, join and permission
 * options) plus query metadata into a QueryObject that carries SELECT, FROM, WHERE and ORDER BY
 * text and a dynamic object type describing one result row. The constructor does the preparation.
 * It resolves every selected item to a SelectField to pick the entity tables the query needs, and
 * translates the filter and order-by through the inherited expression translator. When data
 * permission is required, it loads a data-rule filter from the permission service and keeps it
 * apart from the user filter. BuilderQuery must then be called; it rebuilds the row type and runs
 * the select, where, order-by and from builders in that order. State such as SelectTables,
 * FilterClauseString, DataRuleFilterString, pkFullname and DicTableAlias lives in inherited
 * members shared by those steps.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.Query
{
    /// <summary>
    /// 简单查询构造器
    /// </summary>
    public class QueryBuilder : DynamicSqlBuilder

    {
        #region Public 属性

        /// <summary>
        /// 生成的SQL中的条件
        /// </summary>
        public string SQLWhere
        {
            // Assigned by BuildSQLWhere, so it stays null until BuilderQuery has run.
            get;
            protected set;
        }

        /// <summary>
        /// 生成的SQL中排序串
        /// </summary>
        public string SQLOrderBy
        {
            // Assigned by BuildSQLOrderBy from OrderByClauseString during BuilderQuery.
            get;
            protected set;
        }

        /// <summary> 
        /// 生成的SQL中分组串 
        /// </summary>
        public string SQLGroupBy
        {
            // Copied into the QueryObject by BuilderQuery together with the other clause strings.
            get;
            protected set;
        }

        /// <summary>
        /// 生成的SQL中有效字段集合(主要用于排序的字段，因为Oracle下排序字段必须属于select后的字段），这个属性已经废弃。
        /// </summary>
        public List<Tuple<string, string>> SelectFields
        {
            // Each tuple pairs a SQL expression (Item1) with its result alias (Item2).
            // BuildSQLSelect clears and refills the list, then joins it into SQLSelect as "expr AS
            // alias" and into SQLFields as the aliases alone.
            get;
            protected set;
        }

        /// <summary>
        /// 排序字段: componentId,fullFieldName,orderRule
        /// </summary>
        [Obsolete("此属性已废弃，禁止使用")]
        public List<Tuple<string, string, string>> OrderByFields
        {
            // The constructor initializes this to an empty list.
            get;
            protected set;
        }

        #endregion Public 属性

        #region Protected属性

        /// <summary>
        /// 构造查询对象的参数
        /// </summary>
        protected QueryBuilderParemeter Para
        {
            // Read by IniSelectFields, BuildSQLSelect and the where and order-by builders, so the
            // constructor assigns it before anything else.
            get;
            set;
        }

        /// <summary>
        /// 构造SQL的动态模型类
        /// </summary>
        protected DynamicObjectType DynamicObjectType
        {
            // BuilderQuery replaces this with a fresh type named "tempObject" on every call, so
            // properties registered while building the SELECT belong to that call only; it is null
            // before the first call.
            get;
            private set;
        }

        #endregion

        /// <summary>
        ///
        ///	简单查询的构造函数
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="queryInfo">根据查询方案载入的数据查询元数据</param>
        /// <param name="para"></param>
        public QueryBuilder(Context context, QueryInfo queryInfo, QueryBuilderParemeter para) : base(context, queryInfo)
        {
            // Must come first, because IniSelectFields, called a few lines below, reads
            // Para.SelectItems.
            Para = para;
            // These base-class settings are assigned before the GetRealOrderBy and GetRealExpress
            // calls further down.
            ExpParselimit = para.ExpParselimit;
            ExtJoinTables = para.ExtJoinTables;
            BuildBDSqlFromLimit = para.BuildBDSqlFromLimit;
            SqlParams = para.SqlParams;//SQL参数化替换
            // Fills SelectFieldKeys and SelectTables from the selected items; IsolationOrgList is
            // assigned only after this returns.
            IniSelectFields();
            IsolationOrgList = para.IsolationOrgList;
            // Depends on IniSelectFields having just filled SelectFieldKeys, so this line cannot
            // move above that call.
            UsedFieldKeys.AddRange(SelectFieldKeys);

            // Only a placeholder; BuildSQLSelect clears and repopulates it during BuilderQuery.
            SelectFields = new List<Tuple<string, string>>();
            OrderByFields = new List<Tuple<string, string, string>>();

            string filterClause = para.FilterClauseWihtKey;
            // The order-by arrives written with field keys and is translated here into real column
            // expressions.
            OrderByClauseString = GetRealOrderBy(para.OrderByClauseWihtKey);
            ReplaceTables = para.ReplaceTables;
            // 没有排序条件且为分页取数
            if (ObjectUtils.IsNullOrEmpty(OrderByClauseString) && Para.Limit > 0)
            {
                // Paged reads (Limit > 0) with no order fall back to the form's primary key name,
                // so every page sorts the same way; for example Limit 20 with no order-by sorts by
                // the translated key column. BuildSQLOrderBy throws if this still yields nothing.
                string tmpPkFieldName = QueryInfo.Businessinfo.GetForm().PkFieldName;
                OrderByClauseString = GetRealOrderBy(tmpPkFieldName);
            }
            // With data permission, the user filter and the permission rule are stored in separate
            // members, FilterClauseString and DataRuleFilterString, and AddFilter later
            // parenthesizes each of them on its own.
            if (para.RequiresDataPermission)
            {
                // Translated first, so the rule's dynamic expression can be joined onto the
                // already translated text further down.
                FilterClauseString = this.GetRealExpress(filterClause);
                DataRuleFilterParamenter permissonFilterPara = new DataRuleFilterParamenter(para.FormId, DataRuleFilterVersion.NewVersion)
                {
                    ParentFormId = para.ParentFormId,
                    BusinessInfo = queryInfo.Businessinfo,
                    IsLookUp = para.IsLookUp,
                    PermissionItemId = para.PermissionItemId,
                    IsSupportSqlParam = para.IsSupportSqlParam,
                    CustomParams = para.CustomParams
                };
                //bzIsolateOrgIds 是否清空列表。增加判断是否是列表查询，列表查询时，默认勾选该参数才生效
                if (!ListUtils.IsEmpty(para.IsolationOrgList) && para.IsLookUp)
                {
                    permissonFilterPara.bzIsolateOrgIds.AddRange(para.IsolationOrgList); //只有数据范围需要组织隔离信息
                }

                //下发的单据如果打开了查询选项，需要传入bzIsolateOrgIds,避免查询数据时不用过滤，导致有问题(同CodeWalker)
                if (queryInfo.Businessinfo != null && queryInfo.Businessinfo.GetForm().IsCanIssue == 1)
                {
                    List<long> bzIsolateOrgs = null;
                    if (IsolationOrgId != 0)
                    {
                        bzIsolateOrgs = new List<long> { IsolationOrgId };
                    }
                    else if (IsolationOrgList != null)
                    {
                        bzIsolateOrgs = IsolationOrgList.ToList();
                    }
                    permissonFilterPara.bzIsolateOrgIds = bzIsolateOrgs;
                }
                // Returns the data-rule filter for this form and permission item; its pieces are
                // used in the branches below.
                var filter = ServiceHelper.GetService<IPermissionService>().LoadDataRuleFilter(Context, permissonFilterPara);
                //数据规则需要格式化表名
                if ((filter.IsEnabledDetialDRForList && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.FilterString))
                    || (filter.BaseDataRuleFilterObject != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter.BaseDataRuleFilterObject.Filter)))
                {
                    // The subquery builder is given only the form's primary key as its selected
                    // field, together with the rule strings.
                    SqlBuilderParameter para1 = new SqlBuilderParameter();
                    para1.SelectedFieldKeys = new List<string>();
                    para1.SelectedFieldKeys.Add(QueryInfo.Businessinfo.GetForm().PkFieldName);
                    para1.DataRuleFilterString = filter.FilterString;
                    para1.IsEnabledDetialDRForList = filter.IsEnabledDetialDRForList;
                    para1.BaseDataRuleFilterObject = filter.BaseDataRuleFilterObject;
                    // Receives SelectTables as computed by IniSelectFields, so the rule subquery
                    // is built against the same tables the main query uses.
                    DataRuleSqlBuilder dataSqlBuilder = new DataRuleSqlBuilder(Context, QueryInfo, para1, SelectTables);
                    string dataRuleFilter = dataSqlBuilder.BuildSubSqlForQuery();
                    DataRuleFilterString = dataRuleFilter;
                }
                else
                {
                    //数据规则中 考虑动态条件/表达式                           
                    DataRuleFilterString = this.GetRealExpress(filter.FilterString);
                }

                // The rule's dynamic expression is joined onto the user filter, not onto
                // DataRuleFilterString.
                FilterClauseString = Kingdee.BOS.Util.StringUtils.JoinFilterString(FilterClauseString, filter.DynamicFilterExpression);
                // The parameters that the rule's SQL refers to are merged into SqlParams so they
                // can be bound with the final statement.
                ListUtils.AddSqlParams(SqlParams, filter.SQLFilterParams);
            }
            else
            {
                // Without permission checks only the user filter is translated, and
                // DataRuleFilterString is left as it was.
                FilterClauseString = this.GetRealExpress(filterClause);
            }
        }

        #region 构造参数相关方法

        /// <summary>
        /// 根据查询元数据初始化表名关系，字段关系等
        /// </summary>
        private void IniSelectFields()
        {
            // SelectFieldKeys is rebuilt from scratch. The local dictionary ignores key case and
            // keeps one SelectField per key; it is used only to work out which tables are needed.
            SelectFieldKeys = new List<string>();
            Dictionary<string, SelectField> selectFieldList = new Dictionary<string, SelectField>(StringComparer.OrdinalIgnoreCase);
            // Holds an entry table found by matching its primary key name; because it is
            // overwritten on each such match, only the last one found is added to SelectTables
            // after the loop.
            EntityTable entTable = null;

            // Each item resolves to at most one SelectField, except expression items, which
            // resolve each of their variables instead.
            foreach (var selectItem in Para.SelectItems)
            {
                string key = selectItem.GetSelectFieldKey();
                SelectField sField = null;

                // Organization items that the metadata lacks are built on the fly and appended to
                // QueryInfo.SelectFields, so the metadata now carries the built field.
                if (selectItem is SelectorOrgItemInfo)
                {
                    ///指标为隔离组织转换成BD_Accinfo.FOrgID as ***格式的字段
                    sField = QueryInfo.GetSelectField(key);
                    if (sField == null)
                    {
                        sField = BuildOrgSelectField(selectItem as SelectorOrgItemInfo);
                        if (sField == null)
                        {
                            // Thrown when an organization item can neither be found nor built; the
                            // message names the item's Key.
                            throw new KDException("KeyNotFound", string.Format(ResManager.LoadKDString("元数据中标识为{0}的字段不存在", "002002030008137", SubSystemType.FORM, new object[0]), selectItem.Key));
                        }
                        QueryInfo.SelectFields.Add(sField);
                    }
                }
                else if (selectItem is SelectorRefItemInfo)
                {
                    ///指标为引用属性转换成BD_Accinfo.FCurrencyID as ***格式的字段
                    sField = QueryInfo.GetSelectField(key);
                    if (sField == null)
                    {
                        sField = BuildRefSelectField(selectItem as SelectorRefItemInfo, key);
                        if (sField == null)
                        {
                            throw new KDException("KeyNotFound", string.Format(ResManager.LoadKDString("元数据中标识为{0}的字段不存在", "002002030008137", SubSystemType.FORM, new object[0]), selectItem.Key));
                        }
                        QueryInfo.SelectFields.Add(sField);
                    }
                }
                else if (!(selectItem is SelectorConstItemInfo)
                    && !(selectItem is SelectorDialectItemInfo)
                    && !(selectItem is SelectorLargeTextItemInfo))
                {
                    // For an expression item, each variable is resolved on its own: dialect
                    // variables are skipped, missing organization or reference variables are
                    // built, and anything still unresolved throws.
                    if (selectItem is SelectorExprItemInfo)
                    {
                        //如果是表达式，单独遍历处理
                        foreach (var fieldKeyPair in (selectItem as SelectorExprItemInfo).SqlFieldVariable)
                        {
                            if (fieldKeyPair.Value is SelectorDialectItemInfo)
                            {
                                continue;
                            }
                            sField = QueryInfo.GetSelectField(fieldKeyPair.Value.GetSelectFieldKey());
                            if (sField == null && fieldKeyPair.Value is SelectorOrgItemInfo)
                            {
                                sField = BuildOrgSelectField(fieldKeyPair.Value as SelectorOrgItemInfo);
                            }
                            else if (sField == null && fieldKeyPair.Value is SelectorRefItemInfo)
                            {
                                // This passes the variable's own key, not the outer expression's key,
                                // to BuildRefSelectField.
                                sField = BuildRefSelectField(fieldKeyPair.Value as SelectorRefItemInfo, fieldKeyPair.Value.GetSelectFieldKey());
                            }
                            if (sField == null)
                            {
                                throw new KDException("KeyNotFound", string.Format(ResManager.LoadKDString("元数据中标识为{0}的字段不存在", "002002030008137", SubSystemType.FORM, new object[0]), fieldKeyPair.Value.Key));
                            }
                            // Every resolved variable is appended to QueryInfo.SelectFields,
                            // whether it was found there or built.
                            QueryInfo.SelectFields.Add(sField);

                            if (!selectFieldList.ContainsKey(sField.Key))
                            {
                                selectFieldList.Add(sField.Key, sField);
                            }
                        }

                        // Skips the key recording below, so an expression item's own key never
                        // enters SelectFieldKeys; only its variables contribute tables.
                        continue;
                    }

                    // Ordinary field items are looked up directly by their select key.
                    sField = QueryInfo.GetSelectField(key);

                    if (sField == null)
                    {
                        //如果是PK字段，需要进一步探查，例如：FEntityKey_FDetailID，实际应该是FEntityKey
                        //此处有可能会匹配出多维，因为FEntityKey在多维的分录上都存在
                        //此处遍历QueryInfo.EntityTables属性而不是SelectEntityTables，增加表名判断
                        //触发条件：如果多个分录表的标识相同或者相似，例如凭证与现金流量表中的主表键都是FVoucherId
                        //采用此种做法的原因是：前面的流程严格执行了动态构造过程，其中包括添加了primaryKey字段，此字段是通过FIRSTorDEFAULT获取第一个，在找出EntityKey的场合有可能在dt上无法认出primaryKey字段从而无法获取属性
                        //遍历queryInfo.EntityTables属性，可以保证，处理后的EntityTables仅限于querySheme本身计算出来的结果
                        //而前面因为执行了构造动态实体的过程，而单独挑取了SelectEntityTables属性，导致dt比原本的实体要多出不需要的实体
                        //而采用前面的做法仅执行到这一步可以保证所有流程都使用与原来完全相同的实体查询，达到避免以上问题的目的
                        entTable = QueryInfo.EntityTables.Where(t => t.EntryPkFieldName.ToUpperInvariant() == key.ToUpperInvariant()).FirstOrDefault();
                        // With no field for the key, the key is taken as an entry primary key
                        // name, compared without regard to case; if no entity table uses that
                        // name, the item is rejected.
                        if (entTable == null)
                        {
                            throw new KDException("KeyNotFound", string.Format(ResManager.LoadKDString("元数据中标识为{0}的字段不存在", "002002030008137", SubSystemType.FORM, new object[0]), selectItem.Key));
                        }
                    }
                }

                // Blank keys are not recorded, so UsedFieldKeys only receives real keys.
                if (!string.IsNullOrWhiteSpace(key))
                {
                    SelectFieldKeys.Add(key);
                }

                // The first field seen for a key wins; later duplicates do not replace it.
                if (sField != null && !selectFieldList.ContainsKey(sField.Key))
                {
                    selectFieldList.Add(sField.Key, sField);
                }
            }

            // Keeps, in QueryInfo.EntityTables order, each table that owns at least one resolved
            // field, matched by reference; for example fields from the header and one entry give
            // two tables.
            SelectTables = QueryInfo.EntityTables.Where(p => selectFieldList.Values.FirstOrDefault(o => o != null && object.ReferenceEquals(o.EntityTable, p)) != null).ToList();
            // A table found only through its primary key name has no SelectField, so it is
            // appended here unless already present.
            if (entTable != null && !SelectTables.Contains(entTable))
            {
                SelectTables.Add(entTable);
            }

            //在fromclause中增加表关系以便在QueryInfo选择字段中没有相关字段但有相应数据规则的单据过滤相应的数据
            if (QueryInfo.FormIdField != null)
            {
                // Adds the table of the form id field even when no selected item needs it, so that
                // table is also in SelectTables.
                AddEntityTable(QueryInfo.FormIdField.FieldName);
            }
        }

        /// <summary>
        /// Loads the referenced form's metadata by id through MetaDataService and returns its
        /// BusinessInfo; the result is cast to FormMetadata.
        /// </summary>
        protected override BusinessInfo LoadRefBusinessInfo(string refFormId)
        {
            MetaDataService srv = new MetaDataService() { };
            BusinessInfo info = ((FormMetadata)srv.Load(Context, refFormId, true)).BusinessInfo;
            return info;
        }

        /// <summary>
        /// Adds the entity table that owns the named select field, matched by reference among
        /// QueryInfo.EntityTables. It does nothing if the field is unknown or the table is already
        /// listed.
        /// </summary>
        private void AddEntityTable(string fieldName)
        {
            var field = QueryInfo.GetSelectField(fieldName);
            if (field == null)
            {
                return;
            }

            var newFormIdTable = QueryInfo.EntityTables.Where(o => object.ReferenceEquals(o, field.EntityTable)).FirstOrDefault();

            if (newFormIdTable != null && !SelectTables.Contains(newFormIdTable))
            {
                SelectTables.Add(newFormIdTable);
            }
        }

        #endregion

        #region 构造SQL语句相关私有方法

        /// <summary>
        /// 生成SQL语句中的Where子句的部分条件
        /// </summary>
        private void BuildSQLWhere()
        {
            // ANDKey starts as a single space so the first condition needs no AND, and each
            // appended condition switches it to " AND ". For example, a where condition A and a
            // filter B give " A", a line break, then " AND (B)".
            string ANDKey = " ";
            StringBuilder sqlbuilder = new StringBuilder();

            // The inherited WhereConditionString goes in first and, unlike the filters, without
            // parentheses.
            if (!string.IsNullOrEmpty(this.WhereConditionString))
            {
                sqlbuilder.Append(ANDKey);
                sqlbuilder.AppendLine(this.WhereConditionString);
                ANDKey = " AND ";
            }

            // AddFilter returns the updated ANDKey because the string is passed by value.
            ANDKey = this.AddFilter(ANDKey, sqlbuilder);


            // 修改主键全名
            if (ObjectUtils.IsNullOrEmpty(pkFullname))
            {
                // Assumes SelectTables has at least one table. The first table's entry key full
                // name is preferred, with its header key full name as fallback; BuildIssueSQL uses
                // the result.
                EntityTable tableQuery = SelectTables[0];
                pkFullname = StringUtils.IsEmpty(tableQuery.EntryPkFullFieldName) ? tableQuery.PkFullFieldName : tableQuery.EntryPkFullFieldName;
            }

            // An organization filter from the base class is appended only when non-empty.
            string orgFilter = this.BuildOrgFilter();
            if (!Kingdee.BOS.Util.StringUtils.IsEmpty(orgFilter))
            {
                sqlbuilder
                    .AppendLine(ANDKey)
                        .Append(orgFilter);
                ANDKey = " AND ";
            }

            // The approved and not-disabled conditions take ANDKey by reference so they can switch
            // it to " AND " themselves.
            BuildSQLWhereIsShowApproved(ref sqlbuilder, ref ANDKey);

            BuildSQLWhereIsShowUsed(ref sqlbuilder, ref ANDKey);

            if (this.QueryInfo.FormIdField != null)
            {
                Form form = this.QueryInfo.Businessinfo.GetForm();
                // Unless the form opts out with IsNotUseFormIdForFilter == 1, rows are limited to
                // those whose form id column equals this form's Id, quoted as a literal, for
                // example <form id column> = '<form Id>'.
                if (form.IsNotUseFormIdForFilter != 1)
                {
                    sqlbuilder.AppendLine(ANDKey)
                            .Append(this.QueryInfo.FormIdField.FullFieldName)
                                .Append(" = ")
                                    .Append("\'")
                                    .Append(this.QueryInfo.Businessinfo.GetForm().Id)
                                    .Append("\'");
                    ANDKey = " AND ";
                }
            }

            // The result has no leading WHERE keyword.
            this.SQLWhere = sqlbuilder.ToString();
        }

        /// <summary>
        /// 加入对象本身的过滤
        /// </summary>
        /// <param name="ANDKey">构造SQL时FROM部分需要的关联条件</param>
        /// <param name="sqlbuilder">构造器</param>
        /// <returns></returns>
        private string AddFilter(string ANDKey, StringBuilder sqlbuilder)
        {
            #region 过滤条件
            // Each filter is wrapped in parentheses so any OR inside it cannot combine with the
            // conditions around it.
            if (!string.IsNullOrEmpty(this.FilterClauseString))
            {
                sqlbuilder.Append(ANDKey);
                sqlbuilder.Append("(");
                sqlbuilder.Append(this.FilterClauseString);
                sqlbuilder.AppendLine(")");
                ANDKey = " AND ";
            }
            if (!string.IsNullOrEmpty(this.DataRuleFilterString))
            {
                sqlbuilder.Append(ANDKey);
                sqlbuilder.Append("(");
                sqlbuilder.Append(this.DataRuleFilterString);
                sqlbuilder.AppendLine(")");
                ANDKey = " AND ";
            }

            #endregion
            return ANDKey;
        }


        /// <summary>
        /// 构造SQL语句的Where子句的部分条件：主要是处理下发单据的隔离组织
        /// </summary>
        private void BuildSQLWhereIsolationOrg(ref StringBuilder sqlbuilder, ref string ANDKey)
        {
            #region 隔离组织

            // Builds an isolation-organization condition: a single non-zero IsolationOrgId wins,
            // otherwise the non-zero ids in IsolationOrgList are used.
            string orgids = "";
            string orgfilterString = "";

            if (this.QueryInfo.IsolationOrgField != null)
            {
                if (this.IsolationOrgId != 0)
                {
                    orgids = this.IsolationOrgId.ToString();
                    // The condition uses the field's full name and the id, for example "
                    // t.FOrgId=5 ".
                    orgfilterString = string.Format(" {0}={1} ", this.QueryInfo.IsolationOrgField.FullFieldName, this.IsolationOrgId);

                    this.BuildIssueSQL(sqlbuilder, ANDKey, orgids, orgfilterString);
                    ANDKey = " AND ";
                }
                else
                {
                    if (this.IsolationOrgList != null && this.IsolationOrgList.Count > 0)
                    {
                        // Zero ids are skipped and the rest are joined with a trailing comma,
                        // which the next block removes.
                        foreach (long item in this.IsolationOrgList)
                        {
                            if (item != 0)
                            {
                                orgids += item + ",";
                            }
                        }
                    }

                    if (orgids.Length > 0)
                    {
                        orgids = orgids.Substring(0, orgids.Length - 1);

                        // Counts the original list rather than the ids kept, so {0, 5} gives "IN
                        // (5)" while {5} gives "=5".
                        if (this.IsolationOrgList.Count == 1)
                        {
                            orgfilterString = this.QueryInfo.IsolationOrgField.FullFieldName + "=" + orgids;
                        }
                        else
                        {
                            orgfilterString = this.QueryInfo.IsolationOrgField.FullFieldName + " IN (" + orgids + ")";
                        }

                        this.BuildIssueSQL(sqlbuilder, ANDKey, orgids, orgfilterString);
                        ANDKey = " AND ";
                    }
                }
            }

            // When no organization condition was produced for an issuable form, the plain filters
            // are appended here; otherwise BuildIssueSQL has already folded FilterClauseString
            // into its condition.
            if (orgfilterString.Length == 0 && this.QueryInfo.Businessinfo.GetForm().IsCanIssue == 1)
            {
                ANDKey = AddFilter(ANDKey, sqlbuilder);
            }
            #endregion
        }

        /// <summary>
        /// 拼接两个Filter
        /// </summary>
        /// <param name="filter1"></param>
        /// <param name="filter2"></param>
        /// <returns></returns>
        private string CombineFilter(string filter1, string filter2, string oper)
        {
            // Thin wrapper over StringUtils.JoinFilterString with an explicit operator.
            return StringUtils.JoinFilterString(filter1, filter2, oper);
        }

        /// <summary>
        /// 增加下发单据组织隔离条件
        /// 原SQL语句生成多个SELECT语句，无子查询并统一到UNION，0次访问，合并条件逻辑不清晰，难以维护，没有必要
        /// </summary>
        private void BuildIssueSQL(StringBuilder sqlbuilder, string ANDKey, string orgs, string orgfilterString)
        {
            // For issuable forms with organizations, the condition becomes (filter AND org
            // condition) OR (filter AND key IN the header table's "_Issue" rows whose FIssueOrgid
            // is in the list). For orgs "5,7", a row passes if it belongs to one of them directly
            // or was issued to one of them.
            if ((this.QueryInfo.Businessinfo.GetForm().IsCanIssue == 1) && (!string.IsNullOrWhiteSpace(orgs)))
            {
                string tmpFilterString1 = CombineFilter(this.FilterClauseString, orgfilterString, "AND");
                // Repeats the user filter inside the issue branch so the OR cannot widen the
                // result past the filter.
                string flt1 = Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.FilterClauseString) ? "" : string.Format("{0} AND ", this.FilterClauseString);
                string flt2 = "(" + flt1 + pkFullname + " IN (SELECT " + this.QueryInfo.Businessinfo.GetForm().PkFieldName +
                                            " FROM " + this.QueryInfo.Businessinfo.GetEntity(0).TableName +
                                            "_Issue WHERE FIssueOrgid in (" + orgs + ")))";
                string tmpFilterString2 = CombineFilter(tmpFilterString1, flt2, "OR");
                orgfilterString = tmpFilterString2;

            }
            // Both parameters are local copies, so the caller must set ANDKey to " AND " itself
            // after this call.
            sqlbuilder
                .AppendLine(ANDKey)
                    .AppendFormat("({0})", orgfilterString);
        }

        /// <summary>
        /// 增加单据已审核条件
        /// </summary>
        /// <param name="sqlbuilder"></param>
        /// <param name="ANDKey"></param>
        private void BuildSQLWhereIsShowApproved(ref StringBuilder sqlbuilder, ref string ANDKey)
        {
            // Applies only to base-data forms that asked for approved rows; the condition is
            // written with the status field's key and translated by GetRealExpress.
            if (this.QueryInfo.Businessinfo.GetForm().ElementType == ElementTypes.ELEMENT_TYPE_BASEFORM
                 && Para.IsShowApproved)
            {
                Field status = this.QueryInfo.Businessinfo.GetBillStatusField();
                if (status != null && !string.IsNullOrWhiteSpace(status.FieldName))
                {
                    // Compares the bill status field with 'C'; the line is skipped when the form
                    // has no status field or its FieldName is blank.
                    sqlbuilder
                        .AppendLine(ANDKey)
                            .Append(this.GetRealExpress("{0}='C'".FormatWith(status.Key)));
                    ANDKey = " AND ";
                }
            }
        }

        /// <summary>
        /// 增加单据未禁用条件
        /// </summary>
        /// <param name="sqlbuilder"></param>
        /// <param name="ANDKey"></param>
        private void BuildSQLWhereIsShowUsed(ref StringBuilder sqlbuilder, ref string ANDKey)
        {
            // Same gate as the approved filter, but keyed on a field with key FFORBIDSTATUS that
            // must exist and have a FieldName.
            if (this.QueryInfo.Businessinfo.GetForm().ElementType == ElementTypes.ELEMENT_TYPE_BASEFORM
                && Para.IsShowUsed)
            {
                Field forbidStatus = this.QueryInfo.Businessinfo.GetField("FFORBIDSTATUS");
                if (forbidStatus != null && !string.IsNullOrWhiteSpace(forbidStatus.FieldName))
                {
                    sqlbuilder
                        .AppendLine(ANDKey)
                            .Append(GetRealExpress("FFORBIDSTATUS='A'"));
                    ANDKey = " AND ";
                }
            }
        }

        /// <summary>
        /// 查看单据界面（includdeBlank = false）时肯定不需要再加查看自身的快照，因此只需查看所包括单据中是否有无禁用的即可
        /// 如果不作区分又不单作判断，在含有审核或无禁用字段的快照时点开会没有数据（如发票）
        /// </summary>
        /// <param name="ANDKEY"></param>
        /// <returns></returns>
        public string BuildSQLIsShowUsedForLook(string ANDKEY = " AND ")
        {
            // Uses the same test as BuildSQLWhereIsShowUsed but returns the fragment prefixed with
            // ANDKEY instead of appending it, and returns an empty string when the test fails.
            if (this.QueryInfo.Businessinfo.GetForm().ElementType == ElementTypes.ELEMENT_TYPE_BASEFORM
                && Para.IsShowUsed)
            {
                Field forbidStatus = this.QueryInfo.Businessinfo.GetField("FFORBIDSTATUS");
                if (forbidStatus != null && !string.IsNullOrWhiteSpace(forbidStatus.FieldName))
                {
                    return ANDKEY + GetRealExpress("FFORBIDSTATUS='A'");
                }
            }
            return "";
        }


        /// <summary>
        /// 构造SQL语句的Order By子句
        /// </summary>
        private void BuildSQLOrderBy()
        {
            // The constructor already defaulted the order to the primary key for paged reads, so
            // this throws only when even that produced nothing.
            this.SQLOrderBy = this.OrderByClauseString;
            // 没有排序条件且为分页取数
            if (ObjectUtils.IsNullOrEmpty(this.SQLOrderBy) && Para.Limit > 0 && ObjectUtils.IsNullOrEmpty(this.SQLOrderBy))
            {
                throw new KDException("BuildSQLOrderBy", ResManager.LoadKDString("分页取数需要排序条件或者单据有设置主键。", "002002030030544", SubSystemType.FORM, new object[0]));
            }
        }

        /// <summary>
        /// 构造SQL语句的Group By子句 
        /// </summary>
        private void BuildSQLGroupBy()
        {
        }

        /// <summary>
        /// 生成SQL语句
        /// </summary>
        /// <returns>结果返回一个易于序列化的QueryObject查询对象</returns>
        public QueryObject BuilderQuery()
        {
            // A new row type on each call keeps properties from an earlier build out of this one.
            this.DynamicObjectType = new DynamicObjectType("tempObject");

            // SELECT comes first because it registers the row properties; WHERE runs next and
            // relies on SelectTables for the primary key default.
            this.BuildSQLSelect();
            this.BuildSQLWhere();
            this.BuildSQLOrderBy();
            // FROM is built last, after the select, where and order-by builders.
            this.BuildSQLFROM();

            // Paging, distinct and top-row options are passed through from Para; the SQL texts
            // come from the steps above.
            QueryObject queryObject = new QueryObject();
            queryObject.SQLFrom = this.SQLFrom;
            queryObject.SQLFields = this.SQLFields;
            queryObject.SQLSelect = this.SQLSelect;
            queryObject.SQLWhere = this.SQLWhere;
            queryObject.SQLOrderBy = this.SQLOrderBy;
            queryObject.SQLGroupBy = this.SQLGroupBy;
            queryObject.IsDistincted = this.Para.IsDistincted;
            queryObject.DynamicObjectType = this.DynamicObjectType;
            queryObject.TopRowCount = this.Para.TopRowCount;
            queryObject.DicTableAlias = DicTableAlias;
            queryObject.StartRow = Para.StartRow;
            queryObject.Limit = Para.Limit;
            return queryObject;
        }
        #endregion

        #region SELECT语句构造部分

        /// <summary>
        /// 获取表之间的关联标志
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        protected override string GetJoinString(string tableName)
        {
            // Tables are LEFT JOINed unless Para marks that table name for an inner join.
            string joinstr = " LEFT JOIN ";
            var join = Para.GetTableJoinOption(tableName);
            if (join == QueryBuilderParemeter.JoinOption.InnerJoin)
            {
                joinstr = " INNER JOIN ";
            }
            return joinstr;
        }

        /// <summary>
        /// 构造SQL语句中Select部分（[字段],[...])
        /// </summary>
        protected override void BuildSQLSelect()
        {
            // Cleared so a second BuilderQuery call does not append duplicate columns.
            SelectFields.Clear();
            // Caller-declared properties are registered first with the given types; names already
            // in the row type are left unchanged.
            if (Para.DynamicRegister)
            {
                foreach (var item in Para.DynamicRegisterKeys.Keys)
                {
                    Type pType;
                    Para.DynamicRegisterKeys.TryGetValue(item, out pType);
                    DynamicProperty property;
                    if (!this.DynamicObjectType.Properties.TryGetValue(item, out property))
                    {
                        this.DynamicObjectType.RegisterSimpleProperty(item, pType);
                    }
                }
            }

            foreach (var item in Para.SelectItems)
            {
                string key = item.GetSelectFieldKey();
                SelectField field = null;

                // Lot and base-data text items are tested before SelectorBDItemInfo because both
                // are cast to it below, and the plain reference branch would otherwise take them.
                // Each emits two columns: the id as "<key>_Id" with a reference property, and a
                // text column suffixed "_TEXT".
                if (item is SelectorLotItemInfo)
                {
                    var lotField = this.QueryInfo.Businessinfo.GetField(key) as LotField;
                    field = QueryInfo.GetSelectField(key);

                    // Assumes the key resolves to a select field; the id alias is the field key
                    // plus "_Id", for example "FLot_Id".
                    var fieldName = field.Key + "_Id";
                    //注册__ref数据模型
                    this.SelectFields.Add(new Tuple<string, string>(field.FullFieldName, fieldName));
                    this.RegisterRefProperty((item as SelectorBDItemInfo).RefDynamicObjectType, lotField, fieldName);

                    var textExt = "_TEXT";

                    // The text column name and its property name both get the "_TEXT" suffix,
                    // keeping the two aligned.
                    var textFieldName = field.GetSelectFieldNameNoAs() + textExt;
                    var textKey = this.RegisterProperty(new SelectorLotItemInfo(item.PropertyName + textExt));
                    this.SelectFields.Add(new Tuple<string, string>(textFieldName, textKey));
                }
                else if (item is SelectorBaseDataTextItemInfo)
                {
                    var selField = this.QueryInfo.Businessinfo.GetField(key) as BaseDataTextField;
                    field = QueryInfo.GetSelectField(key);

                    var fieldName = field.Key + "_Id";
                    //注册__ref数据模型
                    this.SelectFields.Add(new Tuple<string, string>(field.FullFieldName, fieldName));
                    this.RegisterRefProperty((item as SelectorBDItemInfo).RefDynamicObjectType, selField, fieldName);

                    var textExt = "_TEXT";

                    var textFieldName = field.GetSelectFieldNameNoAs() + textExt;
                    var textKey = this.RegisterProperty(new SelectorBaseDataTextItemInfo(item.PropertyName + textExt));
                    this.SelectFields.Add(new Tuple<string, string>(textFieldName, textKey));
                }
                else if (item is SelectorBDItemInfo)
                {
                    // Plain reference items emit only the id column and register the matching
                    // "_Ref" complex property.
                    field = QueryInfo.GetSelectField(key);
                    var fieldName = field.Key + "_Id";
                    this.SelectFields.Add(new Tuple<string, string>(field.FullFieldName, fieldName));

                    this.RegisterRefProperty((item as SelectorBDItemInfo).RefDynamicObjectType
                        , this.QueryInfo.Businessinfo.GetField(key) as BaseDataField ,fieldName);
                }
                else if (item is SelectorOrgItemInfo)
                {
                    // Organization items are tested before SelectorRefItemInfo;
                    // GetSelectorItemInfo casts them to that type. A field that still cannot be
                    // built adds no column.
                    field = QueryInfo.GetSelectField(key);
                    if (field == null)
                    {
                        field = BuildOrgSelectField(item as SelectorOrgItemInfo);
                    }

                    if (field != null)
                    {
                        var fieldKey = this.RegisterProperty(item, field);
                        SelectFields.Add(new Tuple<string, string>(field.GetSelectFieldNameNoAs(), fieldKey));
                    }
                }
                else if (item is SelectorRefItemInfo)
                {
                    field = QueryInfo.GetSelectField(key);
                    if (field == null)
                    {
                        field = BuildRefSelectField(item as SelectorRefItemInfo, key);
                    }

                    if (field != null)
                    {
                        var fieldKey = this.RegisterProperty(item, field);
                        SelectFields.Add(new Tuple<string, string>(field.GetSelectFieldNameNoAs(), fieldKey));
                    }
                }
                else if (item is SelectorConstItemInfo)
                {
                    // For a constant item the item's Key itself is the SQL text placed in the
                    // select list.
                    var fieldKey = this.RegisterProperty(item);
                    SelectFields.Add(new Tuple<string, string>(item.Key, fieldKey));
                }
                else if (item is SelectorExprItemInfo)
                {
                    var fieldKey = this.RegisterProperty(item);
                    // The expression item produces its own SQL from QueryInfo; only the alias
                    // comes from RegisterProperty.
                    var fieldValue = (item as SelectorExprItemInfo).GetSelectString(QueryInfo);
                    SelectFields.Add(new Tuple<string, string>(fieldValue, fieldKey));
                }
                else if (item is SelectorDialectItemInfo)
                {
                    var fieldKey = this.RegisterProperty(item);
                    var fieldValue = (item as SelectorDialectItemInfo).GetSelectString();
                    SelectFields.Add(new Tuple<string, string>(fieldValue, fieldKey));
                }
                else if (item is SelectorLargeTextItemInfo)
                {
                    // Large text adds a second column suffixed "_TAG" to both the column name and
                    // the alias, next to the main value.
                    field = QueryInfo.GetSelectField(key);
                    if (field != null)
                    {
                        var fieldKey = this.RegisterProperty(item, field);
                        SelectFields.Add(new Tuple<string, string>(field.GetSelectFieldNameNoAs(), fieldKey));
                        //查询数据库指定返回XML字段串
                        var tag = "_TAG";
                        var fieldKeyTag = this.RegisterProperty(new SelectorLargeTextItemInfo(item.PropertyName + tag));

                        var mcFieldName = field.GetSelectFieldNameNoAs() + tag;
                        var mcFieldKey = fieldKey + tag;
                        SelectFields.Add(new Tuple<string, string>(mcFieldName, mcFieldKey));
                    }
                }
                else
                {
                    // Other items use their mapped field. Failing that, the key is tried as an
                    // entry primary key name and selected as "<table alias>.<key> AS <key>", with
                    // no row property registered for it.
                    field = QueryInfo.GetSelectField(key);
                    if (field != null)
                    {
                        var fieldKey = this.RegisterProperty(item, field);
                        SelectFields.Add(new Tuple<string, string>(field.GetSelectFieldNameNoAs(), fieldKey));
                    }
                    else
                    {
                        //如果是PK字段，需要进一步探查，例如：FEntityKey_FDetailID，实际应该是FEntityKey
                        //此处有可能会匹配出多维，因为FEntityKey在多维的分录上都存在
                        var table = QueryInfo.EntityTables.Where(t => t.EntryPkFieldName.ToUpperInvariant() == key.ToUpperInvariant()).FirstOrDefault();
                        if (table != null)
                        {
                            this.SelectFields.Add(new Tuple<string, string>(table.TableNameAs + "." + key, key));
                            continue;
                        }
                    }
                }
            }
            // Both strings keep SelectFields order, so column positions in SQLSelect and SQLFields
            // match one for one.
            this.SQLSelect = string.Join(",", this.SelectFields.Select(o => o.Item1 + " AS " + o.Item2));
            this.SQLFields = string.Join(",", this.SelectFields.Select(o => o.Item2));
        }

        /// <summary>
        /// 注册__ref类属性
        /// </summary>
        /// <param name="refdt"></param>
        /// <param name="field"></param>
        /// <param name="fieldName"></param>
        private void RegisterRefProperty(DynamicObjectType refdt, BaseDataField field, string fieldName)
        {
            //类属性固定增加_ref在后面
            var propertyName = field.Key + "_Ref";
            // The reference property is always "<field key>_Ref"; the ReferenceAttribute points
            // the id property at it by that name.
            var refAttr = new ReferenceAttribute(propertyName);
            refAttr.ReferenceObjectProperty = propertyName;
            var attrs = new List<Attribute>();
            attrs.Add(refAttr);
            // Expects the referenced form's row type to have an "Id" property; the id column is
            // typed like it.
            var propertyType = field.RefFormDynamicObjectType.Properties["Id"].PropertyType;

            // The id column registered here is named by fieldName ("<key>_Id"), the same alias
            // used in the select list.
            DynamicObjectType.RegisterSimpleProperty(fieldName, propertyType, null, false, attrs.ToArray());
            var dt = refdt;
            // The supplied reference row type is used only when it has properties; otherwise the
            // field's own referenced form type is used.
            if (dt == null || dt.Properties.Count == 0)
            {
                dt = field.RefFormDynamicObjectType;
            }
            // The complex property is marked DbIgnore and aliased to the id column, so it is not
            // read as a column itself.
            DynamicObjectType.RegisterComplexProperty(propertyName, dt, false,
             new DbIgnoreAttribute(), new SimplePropertyAttribute()
             {
                 Alias = fieldName
             });
        }

        /// <summary>
        /// 注册动态模型类属性，所有属性在构造时仅注册一次
        /// </summary>
        /// <param name="selectorItem">SelectorItem选择项</param>
        /// <returns>返回注册后动态模型属性名：ID，NAME等</returns>
        protected string RegisterProperty(SelectorItemInfo selectorItem, SelectField selectField = null)
        {
            // The caller may pass a field already built; otherwise it is looked up by the item's
            // select key.
            if (selectField == null)
            {
                selectField = this.QueryInfo.GetSelectField(selectorItem.GetSelectFieldKey());
            }
            // Dots become underscores, so "FSupplierId.FName" is registered as
            // "FSupplierId_FName".
            var fieldKey = selectorItem.PropertyName.Replace('.', '_');
            // The type defaults to string, may be replaced by the item's own type for constant,
            // expression and large-text items, and a resolved select field's type overrides all of
            // them.
            var propertyType = typeof(string);
            if (selectorItem is SelectorConstItemInfo)
            {
                propertyType = (selectorItem as SelectorConstItemInfo).PropertyType;
            }
            if (selectorItem is SelectorExprItemInfo)
            {
                propertyType = (selectorItem as SelectorExprItemInfo).PropertyType;
            }
            if (selectorItem is SelectorLargeTextItemInfo)
            {
                propertyType = (selectorItem as SelectorLargeTextItemInfo).PropertyType;
            }
            if (selectField != null)
            {
                propertyType = selectField.PropertyType;
            }
            List<object> attrs = new List<object>();
            // A SelectFieldAttribute ties the property to its key and column only when both exist.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(selectorItem.GetSelectFieldKey()) && selectField != null)
            {
                attrs.Add(new SelectFieldAttribute
                {
                    Key = selectorItem.GetSelectFieldKey(),
                    FieldName = selectField.GetSelectFieldNameNoAs()
                });

                var tmpField = this.QueryInfo.Businessinfo.GetField(selectorItem.GetSelectFieldKey());
                // Encryption or provider settings from the form field are carried onto the
                // property when the field is encrypted or names a provider.
                if (tmpField != null && (tmpField.GetFieldEncrty() || !string.IsNullOrEmpty(tmpField.CvpProviderId)))
                {
                    attrs.Add(new SimplePropertyAttribute()
                    {
                        Encrypt = tmpField.GetFieldEncrty(),
                        TableGroup = tmpField.Suffix,
                        CvpProviderId = tmpField.CvpProviderId
                    });
                }
            }

            // Value types get a converter attribute, so values can be converted on load rather
            // than assigned as read.
            if (typeof(ValueType).IsAssignableFrom(propertyType))
            {
                //添加特殊这列特殊的新类型处理：只能处理值类型数据，处理前均当做String，先提供通用入口进行处理
                attrs.Add(new PropertyConverterAttribute(typeof(Kingdee.BOS.Core.Metadata.FieldConverter.ValueTypeConverter)));
            }

            DynamicProperty property = null;
            // Each name is registered once; a later call with the same name returns it without
            // changing its type or attributes.
            if (!this.DynamicObjectType.Properties.TryGetValue(fieldKey, out property))
            {
                this.DynamicObjectType.RegisterSimpleProperty(fieldKey, propertyType, null, false, attrs.ToArray());
            }

            return fieldKey;
        }

        private SelectorItemInfo GetSelectorItemInfo(string selectFieldKey)
        {
            // Splits a dotted key. A single segment matches a non-reference item by Key. Otherwise
            // the first segment is the item Key and the rest forms RefPropertyKey, for example
            // "FCustId.FGroup.FName" gives Key "FCustId" and RefPropertyKey "FGroup.FName".
            string[] keyItems = selectFieldKey.Split(new char[] { '.' });
            SelectorItemInfo items = null;
            string lastItem;
            if (keyItems.Length == 1)
            {
                items = Para.SelectItems.Where(o => !(o is SelectorRefItemInfo) && StringUtils.EqualsIgnoreCase(o.Key, selectFieldKey)).FirstOrDefault();
                return items;
            }
            string refKey = keyItems[1];
            lastItem = keyItems[keyItems.Length - 1];
            // A trailing "Org" segment selects organization items and is not part of
            // RefPropertyKey, so "FX.FY.Org" matches Key "FX" with RefPropertyKey "FY".
            if (StringUtils.EqualsIgnoreCase(lastItem, "Org"))
            {
                if (keyItems.Length > 3)//相对字段属性引用
                {
                    refKey = string.Format("{0}.{1}", refKey, keyItems[2]);
                }
                items = Para.SelectItems.Where(item => item is SelectorOrgItemInfo && StringUtils.EqualsIgnoreCase(item.Key, keyItems[0].Trim()) &&
                                   StringUtils.EqualsIgnoreCase(((SelectorRefItemInfo)item).RefPropertyKey, refKey)).FirstOrDefault();
            }
            else
            {
                // Only the second and third segments form RefPropertyKey; "a.b.c.d" becomes "b.c".
                if (keyItems.Length > 2)//相对字段属性引用
                {
                    refKey = string.Format("{0}.{1}", refKey, keyItems[2]);
                }
                items = Para.SelectItems.Where(o => o is SelectorRefItemInfo && StringUtils.EqualsIgnoreCase(o.Key, keyItems[0].Trim()) &&
                      StringUtils.EqualsIgnoreCase((o as SelectorRefItemInfo).RefPropertyKey, refKey)).FirstOrDefault();
            }
            return items;
        }
        #endregion SELECT语句构造部分

        #region 特殊需求

        /// <summary>
        /// 取得SelectTables列表
        /// </summary>
        /// <returns></returns>
        public List<EntityTable> GetSelectTables()
        {
            // Returns SelectTables as IniSelectFields left it, including the table of the form id
            // field added by AddEntityTable.
            return SelectTables;
        }

        /// <summary>
        /// 取得UsedFieldKey列表
        /// </summary>
        /// <returns></returns>
        public List<string> GetUsedFieldKeys()
        {
            // Includes every non-blank select key recorded by IniSelectFields, which the
            // constructor adds to UsedFieldKeys.
            return UsedFieldKeys;
        }

        /// <summary>
        /// 取得表别名字典列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetDicTableAlias()
        {
            // The same alias map that BuilderQuery copies into the QueryObject.
            return DicTableAlias;
        }

        #endregion
    }
}
