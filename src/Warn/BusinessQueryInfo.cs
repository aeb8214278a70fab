/*
 * Builds and holds the SQL builder parameter for a warning query by turning warning variable
 * fields into select keys over a query's metadata. BuildParameter is the entry point: it gathers
 * keys from the fields, adds the form's primary key and the entry primary keys of every entity
 * table touched, picks those entity tables, attaches the filter and stores the result in
 * SqlBuilderParameter. The AddSelectKey overloads then merge extra keys into that stored
 * parameter, and GetSelectFields and GetSelectField read it back against QueryInfo.SelectFields.
 * Keys are compared case-insensitively throughout, but the spelling kept depends on which method
 * added them.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 业务查询
    /// </summary>
    public class BusinessQueryInfo
    {
        /// <summary>
        /// 查询信息
        /// </summary>
        public QueryInfo QueryInfo { get; set; }
        /// <summary>
        /// SQL生成器参数
        /// </summary>
        public SqlBuilderParameter SqlBuilderParameter { get; set; }

        /// <summary>
        /// The constructor gives SqlBuilderParameter an empty instance, so AddSelectKey and the
        /// readers work on that until BuildParameter replaces it.
        /// </summary>
        public BusinessQueryInfo(QueryInfo queryInfo)
        {
            this.QueryInfo = queryInfo;
            this.SqlBuilderParameter = new SqlBuilderParameter();
        }

        /// <summary>
        /// Builds a fresh parameter instead of changing the stored one, and replaces the stored one
        /// at the end, so keys added earlier through AddSelectKey are dropped by a later call.
        /// </summary>
        public SqlBuilderParameter BuildParameter(List<WarnVariableField> warnVariableFields, string filterString)
        {
            var sqlBuilderParameter = new SqlBuilderParameter();
            // The form primary key is lowercased here, and the Contains check below is
            // case-sensitive against keys that keep the spelling of the warning fields.
            var pkFieldName = this.GetPkFieldName(this.QueryInfo.Businessinfo).ToLowerInvariant();
            var selectedFieldKeys = this.CreateSelectFieldKeys(warnVariableFields);
            if (!selectedFieldKeys.Contains(pkFieldName))
            {
                selectedFieldKeys.Add(pkFieldName);
            }

            // The entry primary keys of each entity table behind the selected fields are merged
            // in, so rows of each table can be told apart in the result.
            var entityKeys = this.GetEntityTableKeys(selectedFieldKeys);
            selectedFieldKeys = WarnParserHelper.MargeListIgnoreCase(selectedFieldKeys, entityKeys);
            // When merging leaves a single blank key, the first select field of the query is added
            // so the SQL still has a column to select.
            if (selectedFieldKeys == null || selectedFieldKeys.Count == 1 && selectedFieldKeys[0].IsNullOrEmptyOrWhiteSpace())
            {
                if (this.QueryInfo.SelectFields != null && this.QueryInfo.SelectFields.Count > 0)
                {
                    selectedFieldKeys.Add(this.QueryInfo.SelectFields[0].Key);
                }
            }

            sqlBuilderParameter.SelectedFieldKeys = selectedFieldKeys;

            // This runs after SelectedFieldKeys is set on the new parameter, because it reads the
            // entity tables from those keys.
            this.SetSelectEntityTables(sqlBuilderParameter);
            // A blank filter leaves FilterClauseWihtKey at its default rather than setting an
            // empty clause.
            if (!filterString.IsEmpty())
            {
                sqlBuilderParameter.FilterClauseWihtKey = filterString;
            }

            this.SqlBuilderParameter = sqlBuilderParameter;

            return sqlBuilderParameter;

        }

        /// <summary>
        /// 根据监控变量字段集合创建查询字段的Key集合
        /// </summary>
        public List<string> CreateSelectFieldKeys(IEnumerable<WarnVariableField> warnVariableFields)
        {
            // A case-insensitive dictionary dedupes keys and keeps the first spelling seen, and
            // its key list is returned in insertion order. For a base data field with Key
            // "FCustId" and SrcDisplayFieldName "FName", the keys "FCustId" and "FCustId.FName"
            // are produced.
            if (warnVariableFields.IsEmpty())
            {
                return new List<string>();
            }
            var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in warnVariableFields)
            {
                var key = item.FieldName;
                // A message variable's FiledName replaces the field's own FieldName as the select
                // key.
                if (item.MessageVeriable != null)
                {
                    key = item.MessageVeriable.FiledName;
                }
                if (!keys.ContainsKey(key))
                {
                    keys.Add(key, key);
                }

                // The FormField branches are tried in order, and only the first match adds keys:
                // the field itself as base data, a base property field through its controlling
                // base data field, or any other field whose control field is base data.
                if (item.FormField != null)
                {
                    if (item.FormField is BaseDataField)
                    {
                        var baseDataField = item.FormField as BaseDataField;
                        var baseDataFieldKey = this.GetBaseDataFieldSelectKey(baseDataField);
                        if (!keys.ContainsKey(baseDataFieldKey))
                        {
                            keys.Add(baseDataFieldKey, baseDataFieldKey);
                        }
                    }
                    else if (item.FormField is BasePropertyField)
                    {
                        var basePropertyField = item.FormField as BasePropertyField;
                        var controlField = basePropertyField.ControlField as BaseDataField;
                        if (controlField != null)
                        {
                            var baseDataFieldKey = this.GetBaseDataFieldSelectKey(controlField);
                            if (!keys.ContainsKey(baseDataFieldKey))
                            {
                                keys.Add(baseDataFieldKey, baseDataFieldKey);
                            }
                        }
                    }
                    else if (item.FormField.ControlField != null)
                    {
                        var baseDataField = item.FormField.ControlField as BaseDataField;
                        if (baseDataField != null)
                        {
                            //添加一个Id
                            if (!keys.ContainsKey(baseDataField.Key))
                            {
                                keys.Add(baseDataField.Key, baseDataField.Key);
                            }
                            var baseDataFieldKey = this.GetBaseDataFieldSelectKey(baseDataField);
                            if (!keys.ContainsKey(baseDataFieldKey))
                            {
                                keys.Add(baseDataFieldKey, baseDataFieldKey);
                            }
                        }
                    }
                }
                else if (item.MessageVeriable != null)
                {
                    if (item.MessageVeriable.IsBaseDataField)
                    {
                        var key1 = item.FieldName + "." + item.MessageVeriable.SrcDisplayFieldName;
                        if (!keys.ContainsKey(key1))
                        {
                            keys.Add(key1, key1);
                        }
                    }
                }
            }

            return keys.Keys.ToList();
        }

        /// <summary>
        /// Forms the "Key.SrcDisplayFieldName" path used to select the display column of base data.
        /// </summary>
        private string GetBaseDataFieldSelectKey(BaseDataField baseDataField)
        {
            return baseDataField.Key + "." + baseDataField.SrcDisplayFieldName;
        }

        /// <summary>
        /// Keys are uppercased before merging into the stored parameter, so call this after
        /// BuildParameter or the keys go into the constructor's empty parameter and are lost on the
        /// next build.
        /// </summary>
        public void AddSelectKey(List<string> selectKeys)
        {
            var selectedFieldKeys = selectKeys.Select(c => c.ToUpperInvariant()).ToList();

            this.SqlBuilderParameter.SelectedFieldKeys = WarnParserHelper.MargeListIgnoreCase(this.SqlBuilderParameter.SelectedFieldKeys, selectedFieldKeys);
        }

        /// <summary>
        /// Builds uppercased keys from metadata fields through the protected overload and merges
        /// them into the stored parameter.
        /// </summary>
        public void AddSelectKey(List<Field> fields)
        {
            var keys = CreateSelectFieldKeys(fields);
            this.SqlBuilderParameter.SelectedFieldKeys = WarnParserHelper.MargeListIgnoreCase(this.SqlBuilderParameter.SelectedFieldKeys, keys);
        }

        /// <summary>
        /// 获取关联SQL出来的字段信息
        /// </summary>
        public List<SelectField> GetSelectFields()
        {
            var selectedFieldKeys = this.SqlBuilderParameter.SelectedFieldKeys;
            if (selectedFieldKeys.IsEmpty<string>())
            {
                return new List<SelectField>();
            }
            // The result follows the order of QueryInfo.SelectFields, and selected keys that match
            // no select field's Key are left out.
            var selectFields = QueryInfo.SelectFields
                .Where(x => selectedFieldKeys.Any(c => c.EqualsIgnoreCase(x.Key)))
                .ToList();

            return selectFields;
        }

        /// <summary>
        /// 获取查询字段
        /// </summary>
        public SelectField GetSelectField(string key)
        {
            // Returns null when the key is not among the selected keys, even if the query defines
            // it, so callers only get columns the SQL will produce.
            var selectedFieldKeys = this.SqlBuilderParameter.SelectedFieldKeys;
            if (selectedFieldKeys.IsEmpty<string>())
            {
                return null;
            }
            var selectedFieldKey = selectedFieldKeys.FirstOrDefault(c => c.EqualsIgnoreCase(key));
            if (selectedFieldKey.IsNullOrEmptyOrWhiteSpace())
            {
                return null;
            }
            return this.QueryInfo.GetSelectField(key);
        }

        /// <summary>
        /// 获取实体
        /// </summary>
        protected List<string> GetEntityTableKeys(List<string> selectedFieldKeys)
        {
            // Despite the name, this returns entry primary key select keys, not table keys: it
            // finds the entity tables of the selected fields and maps each through
            // GetEntityPkFieldName.
            if (selectedFieldKeys.IsEmpty<string>())
            {
                return new List<string>();
            }
            var allTableKeys = QueryInfo.SelectFields
                .Where(x => selectedFieldKeys.Any(c => c.EqualsIgnoreCase(x.Key)) && x.EntityTable != null)
                .Select(x => x.EntityTable.Key)
                .Distinct()
                .ToList();



            var entityTables = QueryInfo.EntityTables.Where(x => allTableKeys.Contains(x.Key));

            var selectKeys = this.GetEntityPkFieldName(this.QueryInfo, entityTables.ToList());

            return selectKeys;
        }

        /// <summary>
        /// 设置选择的实体表
        /// </summary>
        protected void SetSelectEntityTables(SqlBuilderParameter sqlBuilderParameter)
        {
            var selectedFieldKeys = sqlBuilderParameter.SelectedFieldKeys;
            if (selectedFieldKeys.IsEmpty<string>())
            {
                return;
            }

            var selectFields = QueryInfo.SelectFields
                .Where(x => selectedFieldKeys.Any(c => c.EqualsIgnoreCase(x.Key)))
                .ToList();

            // More keys than matched select fields means some keys are absent from the query. The
            // missing keys are logged with the root entity name, or DTONS when there is no root
            // table, and processing goes on.
            if (selectFields.Count < selectedFieldKeys.Count)
            {
                //有缺失查询列
                var faileddFieldKeys = selectedFieldKeys.Where(c => !QueryInfo.SelectFields.Any(x => x.FieldName.EqualsIgnoreCase(c))).ToList();

                var tableName = this.QueryInfo.Businessinfo.RootTable != null ? this.QueryInfo.Businessinfo.RootTable.Entity.Name : this.QueryInfo.Businessinfo.DTONS;
                WarnParserHelper.Debug("the busisnessinfo not exists '{0}' the key:{1}", tableName, string.Join(",", faileddFieldKeys));
            }

            var allTableKeys = QueryInfo.SelectFields
                .Where(x => selectedFieldKeys.Any(c => c.EqualsIgnoreCase(x.Key)) && x.EntityTable != null)
                .Select(x => x.EntityTable.Key)
                .Distinct()
                .ToList();



            var entityTables = QueryInfo.EntityTables.Where(x => allTableKeys.Contains(x.Key));
            // Tables already on the parameter are kept, and each matched table is added once.
            if (sqlBuilderParameter.SelectEntityTables == null)
            {
                sqlBuilderParameter.SelectEntityTables = new List<EntityTable>();
            }
            foreach (var entity in entityTables)
            {
                if (!sqlBuilderParameter.SelectEntityTables.Contains(entity))
                {
                    sqlBuilderParameter.SelectEntityTables.Add(entity);
                }
            }
        }

        /// <summary>
        /// Reads the primary key field name from the form metadata of the business info.
        /// </summary>
        protected string GetPkFieldName(BusinessInfo businessInfo)
        {
            return businessInfo.GetForm().PkFieldName;
        }

        /// <summary>
        /// 根据Fields集合创建查询字段的Key集合
        /// </summary>
        protected List<string> CreateSelectFieldKeys(List<Field> fields)
        {
            // Each key is uppercased and added once, and a base data field gets its display path
            // appended, for example "FSUPPLIERID.FNAME".
            var list = new List<string>();
            if (fields.IsEmpty<Field>())
            {
                return list;
            }
            foreach (var item in fields)
            {
                var key = item.Key;

                if (item is BaseDataField)
                {
                    var baseDataField = item as BaseDataField;
                    key = key + "." + baseDataField.SrcDisplayFieldName;
                }
                if (!list.Contains(key.ToUpperInvariant()))
                {
                    list.Add(key.ToUpperInvariant());
                }
            }
            return list;
        }

        /// <summary>
        /// 获取实体对应的主键字段名
        /// </summary>
        protected List<string> GetEntityPkFieldName(QueryInfo queryInfo, List<EntityTable> entitys)
        {
            // For an entity with Key "FEntity" and EntryPkFieldName "FEntryID", the candidate key
            // is "FEntity_FEntryID". It is added only if the query defines a select field with
            // that key, and the query's spelling is kept.
            var list = new List<string>();
            foreach (var entity in entitys)
            {
                var pkFieldName = GetEntityPkFieldNameSelectKey(entity.Key, entity.EntryPkFieldName);

                var selectField = queryInfo.SelectFields.FirstOrDefault(c => c.Key.EqualsIgnoreCase(pkFieldName));
                if (selectField != null)
                {
                    if (!list.Any(c => c.EqualsIgnoreCase(selectField.Key)))
                    {
                        list.Add(selectField.Key);
                    }
                }


            }
            return list;
        }

        /// <summary>
        /// Joins the entity key and the primary key field name with an underscore, the form under
        /// which entry primary keys appear among a query's select fields.
        /// </summary>
        public static string GetEntityPkFieldNameSelectKey(string entityKey, string pkFieldName)
        {
            return string.Format("{0}_{1}", entityKey, pkFieldName);
        }

    }
}
