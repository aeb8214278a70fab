/*
 * Checks that the total of one entry column meets a configured comparison, either for the whole
 * entry or separately for each value of a grouping column, and reports every total that fails.
 * InitializeConfiguration must run first: it parses the comma-separated key=value expression into
 * the instance fields and into Validation.FieldKeys. Validate splits the incoming rows by bill
 * number and data entity index. For each bill it creates a temp table, bulk-loads the rows'
 * configured field values, runs a SUM (with GROUP BY when a group column is set) and then releases
 * the temp table name. Each result row is then compared. The DataItem struct carries the temp
 * table name and column list between these SQL steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement.EntryEntity;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Validation.EntryEntity
{
    /// <summary>
    /// 分录合计检查验证器，实现分录明细某一列合计不满足指定条件项的提示验证；返回不符合合计条件的数据【可返回多个数据】
    /// 推荐校验表达式格式：FENTRYITEM=FEntity,FOPERATE=1,FGROUPCOLUMN=FEntity_FMATERIALID,FSUMCOLUMN=FEntity_FQTY,FCOMPAREVALUE=2
    /// 分录分组合计校验; 未配置FGROUPCOLUMN时按整个分录合计校验
    /// 例，按物料分组合计验证，明细表“数量”合计等于2
    /// FENTRYITEM=FEntity,FOPERATE=1,FGROUPCOLUMN=FEntity_FMATERIALID,FSUMCOLUMN=FEntity_FQTY,FCOMPAREVALUE=2
    /// </summary>
    public class MulRowSumValidator : EntryEntityValidatorBase<MulRowSumValidation>
    {
        /// <summary>
        /// Group column key from FGROUPCOLUMN; it stays empty when that key is absent or blank, and
        /// then the whole entry is summed instead of each group.
        /// </summary>
        string groupColumnKey = "";
        /// <summary>
        /// Sum column key from FSUMCOLUMN; its field's PropertyName is used both as the SQL alias
        /// of the sum and to read that sum back in Validate.
        /// </summary>
        string sumColumnKey = "";
        /// <summary>
        /// Operator code from FOPERATE, cast to CompareOpertator in CheckCompareValue; a code that
        /// matches none of its cases makes every sum fail.
        /// </summary>
        int operate;
        /// <summary>
        /// Compare value from FCOMPAREVALUE, parsed with the invariant culture, so "2.5" must use a
        /// dot; it is boxed as a float when passed to the comparison.
        /// </summary>
        float compareValue;

        /// <summary>
        /// Turns a row's values for a list of field keys into a Key that compares by value.
        /// </summary>
        private sealed class KeyHelper
        {
            /// <summary>
            /// One property per resolvable field key, in the given order; keys with no field or no
            /// dynamic property are skipped, so this can be shorter than the key list.
            /// </summary>
            private DynamicProperty[] _properties;
            public KeyHelper(string[] fieldKeys, ValidateContext context)
            {
                List<DynamicProperty> props = new List<DynamicProperty>(fieldKeys.Length);
                foreach (var fieldKey in fieldKeys)
                {
                    var field = context.BusinessInfo.GetField(fieldKey);
                    if (field != null && field.DynamicProperty != null)
                    {
                        // For base data fields, RefIDDynamicProperty is read rather than the
                        // field's own DynamicProperty.
                        if (field is BaseDataField)
                        {
                            props.Add((field as BaseDataField).RefIDDynamicProperty);
                        }
                        else
                        {
                            props.Add(field.DynamicProperty);
                        }
                    }
                }
                this._properties = props.ToArray();
            }

            /// <summary>
            /// Reads each stored property from the row's DataEntity in order and pairs the values
            /// with the row itself.
            /// </summary>
            public KeyHelper.Key GetKey(ExtendedDataEntity x)
            {
                object[] values = new object[this._properties.Length];
                DynamicObject dobj = x.DataEntity;
                for (int i = 0; i < this._properties.Length; i++)
                {
                    values[i] = this._properties[i].GetValue(dobj);
                }
                return new KeyHelper.Key(values, x);
            }

            public struct Key
            {
                public readonly object[] Values;
                public readonly ExtendedDataEntity ExtendedDataEntity;
                /// <summary>
                /// XOR of the hash codes of the non-null values, computed once. XOR ignores order
                /// and cancels equal values: int values 5 and 5 hash to 0, the same as no values at
                /// all. Equals still compares position by position, and equal keys always share a
                /// hash.
                /// </summary>
                private readonly int _hashCode;
                public Key(object[] values, ExtendedDataEntity entity)
                {
                    this.ExtendedDataEntity = entity;
                    this.Values = values;
                    int hcode = 0;
                    foreach(object v in values)
                    {
                        if(v != null)
                        {
                            hcode ^= v.GetHashCode();
                        }
                    }
                    this._hashCode = hcode;
                }
                public override int GetHashCode()
                {
                    return this._hashCode;
                }
                /// <summary>
                /// Keys are equal when the other object is a Key with the same number of values and
                /// each pair matches by object.Equals; the attached ExtendedDataEntity is not
                /// compared.
                /// </summary>
                public override bool Equals(object obj)
                {
                    if (obj is KeyHelper.Key)
                    {
                        KeyHelper.Key k = (KeyHelper.Key)obj;
                        if (k.Values.Length != this.Values.Length)
                        {
                            return false;
                        }
                        for (int i = 0; i < this.Values.Length; i++)
                        {
                            if (!object.Equals(this.Values[i], k.Values[i]))
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Parses Validation.Express into the instance fields, then sets Validation.FieldKeys and
        /// DisplayToFieldKey, which the SQL steps and the error titles read later.
        /// </summary>
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            base.InitializeConfiguration(validateContext, ctx);

            // An expression that is blank or has no '=' anywhere names no column, so configuration
            // stops with an exception.
            if (string.IsNullOrWhiteSpace(Validation.Express) || Validation.Express.IndexOf('=') < 0)
            {
                throw new ApplicationException(ResManager.LoadKDString("未配置要进行检查的字段，请先设置检查字段！", "002002030002332", SubSystemType.BOS));
            }

            string[] exps = Validation.Express.Split(',');
            IList<string> fieldKeys = new List<string>();
            string key = "";
            string value = "";
            foreach (var s in exps)
            {
                key = "";
                value = "";
                // Segments with no '=' or with '=' first are skipped. Only the text before the
                // first '=' and between the first and second '=' is used, so a value containing
                // '=' is cut short. Unknown keys fall through the switch and are ignored.
                if (!string.IsNullOrWhiteSpace(s) && s.IndexOf('=') > 0)
                {
                    key = s.Split('=')[0].ToString();
                    value = s.Split('=')[1].ToString();

                    // Keys match case-insensitively and values are kept as written. When a key
                    // repeats, the last value wins for the scalar fields, but the column keys are
                    // added to fieldKeys again.
                    switch (key.ToUpperInvariant())
                    {
                        case "FENTRYITEM":
                            this.EntityKey = value;
                            break;
                        case "FGROUPCOLUMN":
                            if (ObjectUtils.IsNullOrEmpty(value.ToString()))
                            {
                                break;
                            }
                            this.groupColumnKey = value;//FEntity_FMATERIALID
                            // FieldKeys follows expression order, so the group column comes before
                            // the sum column only when FGROUPCOLUMN is written first; the temp
                            // table columns and inserted values follow this same order.
                            fieldKeys.Add(value);
                            break;
                        case "FSUMCOLUMN":
                            this.sumColumnKey = value;//	FEntity.FQTY
                            fieldKeys.Add(value);
                            break;
                        case "FOPERATE":
                            // Convert.ToInt32 throws FormatException for a non-numeric operator
                            // code.
                            this.operate = Convert.ToInt32(value);
                            break;
                        case "FCOMPAREVALUE":
                            this.compareValue = Convert.ToSingle(value, CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
            // For keys FEntity_FMATERIALID and FEntity_FQTY, the loop appends
            // "FEntity_FMATERIALID,FEntity_FQTY," to whatever DisplayToFieldKey held, and
            // Substring then drops the final comma. GetTitle later splits this string back on
            // commas.
            this.Validation.FieldKeys = fieldKeys.ToArray();
            if (fieldKeys.Count > 0)
            {
                foreach (var fkey in fieldKeys)
                {
                    this.Validation.DisplayToFieldKey += fkey + ",";
                }

                this.Validation.DisplayToFieldKey = this.Validation.DisplayToFieldKey.Substring(0, this.Validation.DisplayToFieldKey.Length - 1);
            }
        }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // Warning-level rules are skipped entirely when the context ignores warnings.
            if (Validation.LevelId == (int)ErrorLevel.Warning && validateContext.IgnoreWarning)
            {
                return;
            }

            if (null == dataEntities || dataEntities.Length == 0)
            {
                return;
            }

            //1. 按单据号分组
            var billGroupData = from p in dataEntities
                                group p by p.BillNo + "_" + p.DataEntityIndex into bill
                                select bill;

            // Rows are grouped by bill number plus data entity index, for example "B001_0".
            // Entries from different bills, or from the same bill number at different indexes, are
            // therefore summed separately.
            foreach (var billGroup in billGroupData.ToList())
            {
                //2、根据分组计算每组合计值，并检查合计值
                var groupDataentities = billGroup.ToList();

                if (groupDataentities.Count > 0)
                {
                    #region 1 元素初始化 属性取值

                    ExtendedDataEntity[] entries = groupDataentities.ToArray();

                    // The entity metadata supplies the entity name used in the error messages.
                    Entity entity = GetEntity(this.EntityKey, validateContext.BusinessInfo);  //this.EntityKey明细实体Key

                    string headKeyValue = string.Empty;
                    if (entries.Length > 0)
                    {
                        // The head primary key of the first row identifies the bill in every error
                        // raised for this group.
                        headKeyValue = GetHeadPkValue(entries[0].DataEntity);
                    }
                    #endregion

                    DynamicObjectCollection objList = null;

                    # region 分组合计结果不满足条件时， 填写错误提示信息
                    string errMessage = string.Empty;

                    // The base SumDataInEntryTable always returns true. An override that returns
                    // false clears the E21 errors for these rows instead of checking them.
                    if (!SumDataInEntryTable(ctx, entries, validateContext, ref objList))
                    {
                        validateContext.RemoveError(entries, this.Validation.DisplayToFieldKey, 0, "E21");
                    }
                    else if (objList != null && objList.Count > 0)
                    {
                        // The select aliases each sum as sumField.PropertyName, which is why the
                        // result row is read by that name here.
                        Field sumField = GetField(this.EntityKey, sumColumnKey, validateContext.BusinessInfo);

                        // Example with material as the group column, Equal and 2: rows A:1, A:1
                        // and B:3 give sums A=2 and B=3, so A passes and only B produces an error.
                        foreach (DynamicObject dobj in objList)
                        {
                            //******存在合计行不满足条件的情况******
                            if (!CheckCompareValue(dobj[sumField.PropertyName], operate, this.compareValue, sumField.FieldType))
                            {
                                // Without a group column there is a single result row, so a bill
                                // gets at most one error; with grouping, each failing group adds
                                // its own error.
                                if (ObjectUtils.IsNullOrEmpty(groupColumnKey))
                                {
                                    errMessage = String.Format(ResManager.LoadKDString("{2}: 实体{1}【{0}】列合计不满足条件！", "002002030002350", SubSystemType.BOS),
                                        sumField.Name, entity.Name, this.Validation.Description);
                                }
                                else
                                {
                                    Field groupField = GetField(this.EntityKey, groupColumnKey, validateContext.BusinessInfo);

                                    object currentGroupFieldValue = null;
                                    string gFieldKeyValue = "";
                                    // The group value is read by FieldName because that is the
                                    // column name the grouped select returns; it is turned into
                                    // text before any display lookup.
                                    currentGroupFieldValue = dobj[groupField.FieldName].ToString();
                                    // Combo fields show the enum item name; within this branch,
                                    // bill status fields are tested first so that they show their
                                    // status name.
                                    if (groupField is ComboField)
                                    {
                                        if (groupField is BillStatusField)
                                        {
                                            gFieldKeyValue = ((BillStatusField)groupField).GetStatusName(currentGroupFieldValue).ToString();
                                        }
                                        else
                                        {
                                            gFieldKeyValue = ((ComboField)groupField).GetEnumItemName(currentGroupFieldValue).ToString();
                                        }
                                    }
                                    else if (groupField is AssistantField)
                                    {
                                        AssistantField tempField = groupField as AssistantField;
                                        // The referenced object is found among this bill's rows by
                                        // matching the text of its "_Id" property to the grouped
                                        // value. Its SrcDisplayFieldName value is shown, or the
                                        // raw value when no row matches.
                                        var valObj = groupDataentities.Where(p => Convert.ToString(p[groupField.PropertyName + "_Id"]) == currentGroupFieldValue.ToString()).Select(p => p[groupField.PropertyName] as DynamicObject).FirstOrDefault();
                                        gFieldKeyValue = valObj == null ? currentGroupFieldValue.ToString() : Convert.ToString(valObj[tempField.SrcDisplayFieldName]);
                                    }
                                    else if (groupField is BaseDataField)//基础资料
                                    {
                                        // Same lookup as above, but the base data object's "Name"
                                        // property is shown.
                                        var valObj = groupDataentities.Where(p => Convert.ToString(p[groupField.PropertyName + "_Id"]) == currentGroupFieldValue.ToString()).Select(p => p[groupField.PropertyName] as DynamicObject).FirstOrDefault();
                                        gFieldKeyValue = valObj == null ? currentGroupFieldValue.ToString() : Convert.ToString(valObj["Name"]);
                                    }
                                    else
                                    {
                                        gFieldKeyValue = currentGroupFieldValue.ToString();
                                    }

                                    errMessage = String.Format(ResManager.LoadKDString("{4}: 实体{3}【{2}】列, 按【{1}】列值【{0}】合计不满足条件！", "002002030002353", SubSystemType.BOS),
                                       gFieldKeyValue, groupField.Name, sumField.Name, entity.Name, this.Validation.Description);
                                }

                                // The error is attached to every row of the bill and carries the
                                // first row's index; its title lists the names of the configured
                                // fields.
                                validateContext.AddError(entries, new ValidationErrorInfo(
                                                          this.Validation.DisplayToFieldKey, headKeyValue,
                                                          entries[0].DataEntityIndex, 0, "E21",
                                                          errMessage, this.GetTitle(validateContext, ','),
                                                          (ErrorLevel)this.Validation.LevelId));
                            }
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// 根据子规则条件比较两个操作数是否满足条件
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="operate"></param>
        /// <param name="value2"></param>
        /// <param name="fieldType"></param>
        /// <returns></returns>  
        bool CheckCompareValue(object value1, int operate, object value2, int fieldType)
        {
            // Returns true only when operate maps to one of the six handled operators and
            // CompareValue reports that comparison as true for the field type; any other operator
            // code leaves result false.
            Boolean result = false;
            CompareValue compare = new CompareValue();
            switch ((CompareOpertator)(operate))
            {//在此操作符中1=等于         8=小于或等于

                case CompareOpertator.Equal:
                    if (compare.Equal(value1, value2, fieldType))
                    {
                        result = true;
                    }
                    break;
                case CompareOpertator.NotEqual:
                    if (compare.NotEqual(value1, value2, fieldType))
                    {
                        result = true;
                    }
                    break;
                case CompareOpertator.Less:
                    if (compare.Less(value1, value2, fieldType))
                    {
                        result = true;
                    }
                    break;
                case CompareOpertator.Greater:
                    if (compare.Greater(value1, value2, fieldType))
                    {
                        result = true;
                    }
                    break;
                case CompareOpertator.GreaterOrEqual:
                    if (compare.GreaterOrEqual(value1, value2, fieldType))
                    {
                        result = true;
                    }
                    break;
                case CompareOpertator.LessOrEqual:
                    if (compare.LessOrEqual(value1, value2, fieldType))
                    {
                        result = true;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// 验证规则报错工，将含有对应实体的字段名称连接到错误提示信息中
        /// </summary>
        /// <param name="validateContext"></param>
        /// <param name="sFieldDelimChar"></param>
        /// <returns></returns> 
        private string GetTitle(ValidateContext validateContext, char sFieldDelimChar = ',')
        {
            // Joins with commas the Name of each field listed in DisplayToFieldKey; keys that
            // resolve to no field are skipped.
            if (string.IsNullOrWhiteSpace(this.Validation.DisplayToFieldKey))
            {
                return string.Empty;
            }

            string[] displayKeys = this.Validation.DisplayToFieldKey.Split(new char[]
            {
            sFieldDelimChar,
            });
            string strReturn = string.Empty;
            foreach (string s in displayKeys)
            {
                Field field = validateContext.BusinessInfo.GetField(s);
                if (field != null)
                {
                    // A comma is added only once strReturn already holds text, so no leading
                    // separator appears.
                    strReturn = string.Concat(new string[]
                     {
                    strReturn,
                    (strReturn == string.Empty) ? "" : ",",
                    field.Name
                     });
                }
            }
            return strReturn;
        }

        /// <summary>
        /// 实体分组合计运算
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="objList"></param>
        /// <returns></returns>
        protected virtual bool SumDataInEntryTable(
            Context ctx,
            ExtendedDataEntity[] dataEntities,
            ValidateContext validateContext, ref DynamicObjectCollection objList)
        {
            #region  sql数据分析
            // The steps run in a fixed order: the CREATE TABLE must run before the bulk insert,
            // and the DataItem it fills carries the table name and column list into both later
            // steps.
            List<SqlObject> _sqls = new List<SqlObject>();

            DataItem dataItem = new DataItem();
            // dataItem is a struct, so it is passed by ref here to keep the values set inside the
            // call; the later calls only read a copy.
            _sqls.Add(new SqlObject(GetEntityTempTableSql(ctx, validateContext, ref dataItem), new List<SqlParam>()));
            DBUtils.ExecuteBatch(ctx, _sqls);

            // The return value is ignored; the rows are written by a bulk insert inside the call.
            GetEntityInsertSql(ctx, validateContext, dataEntities, dataItem);
            objList = DBUtils.ExecuteDynamicObject(ctx, GetEntitySelectSql(ctx, validateContext, dataEntities, dataItem));
            // The temporary table name is released after the results have been read into objList.
            TemporaryTableUtil.DeleteTemporaryTableName(base.Context, dataItem.TempEntityTableName);
            #endregion
            return true;
        }

        /// <summary>
        /// Per-call state shared by the temp-table, insert and select steps; a new one is built for
        /// each bill group in SumDataInEntryTable.
        /// </summary>
        protected struct DataItem
        {
            public bool HasLocaleField;

            public string TempEntityTableName;

            public string TempEntityLocaleTableName;

            /// <summary>
            /// "FRowIndex_" plus the entry's sequence field key, or "FRowIndex_PK" when the entry
            /// has none.
            /// </summary>
            public string TempRowNoColumnName;

            /// <summary>
            /// Comma-separated column names in the exact order in which GetEntityInsertSql adds row
            /// values. Its DataTable columns come from this list, and LoadDataRow fills them by
            /// position.
            /// </summary>
            public string InsertFieldList;

            /// <summary>
            /// Equality conditions joined by AND, matching the temp table to the entry table (or
            /// its alias) on non-locale fields.
            /// </summary>
            public string FieldJoinCondition;

            /// <summary>
            /// The same kind of conditions, matching against the "_L" locale table on locale
            /// fields.
            /// </summary>
            public string LocaleFieldJoinCondition;

            /// <summary>
            /// Restricts the locale table to the LCID of the current culture.
            /// </summary>
            public string FieldWhereCondition;

            public IList<Field> LocaleFields;

            public IList<Field> OtherFields;
        }

        /// <summary>
        /// Creates a temp table name and its CREATE TABLE script. It also records in dataItem the
        /// column list, the split into locale and other fields, and the join and locale filter
        /// conditions; the caller executes the script.
        /// </summary>
        protected virtual string GetEntityTempTableSql(Context ctx, ValidateContext validateContext, ref DataItem dataItem)
        {
            StringBuilder strSql = new StringBuilder();
            dataItem.LocaleFields = new List<Field>();
            dataItem.OtherFields = new List<Field>();

            Entity entryEntity = GetEntity(this.EntityKey, validateContext.BusinessInfo);
            dataItem.TempEntityTableName = TemporaryTableUtil.CreateTemporaryTableName(ctx);
            // The locale table name is the entry table name with "_L" appended.
            dataItem.TempEntityLocaleTableName = string.Format("{0}_L", entryEntity.TableName);

            dataItem.TempRowNoColumnName = string.Format("FRowIndex_{0}",
                            string.IsNullOrWhiteSpace(entryEntity.SeqFieldKey) ? "PK" : entryEntity.SeqFieldKey);

            strSql.AppendLine(string.Format(" create table {0}(", dataItem.TempEntityTableName));
            // The row number column defaults to 0 and receives the 1-based row index inserted
            // later.
            strSql.AppendLine(string.Format(" {0} INT NOT NULL DEFAULT(0), ", dataItem.TempRowNoColumnName));

            Form org = validateContext.BusinessInfo.GetForm();

            // The entry key column takes the form's primary key DB type, with a default of '' when
            // that key is a string and 0 otherwise.
            strSql.AppendLine(string.Format("{0} {1} NOT NULL DEFAULT({2}),", entryEntity.EntryPkFieldName, org.GetPkFieldDbType(),
                org.GetPkFieldType() == typeof(string) ? "''" : "0"));

            // Forms with base data type control also get a master key column. It is listed first
            // in InsertFieldList, so it lines up with the value that is added first for each row.
            if (org.IsBaseDataTypeControl)
            {
                strSql.AppendLine(string.Format("{0} {1} NOT NULL DEFAULT({2}),", org.MasterPKFieldName, org.GetPkFieldDbType(),
                org.GetPkFieldType() == typeof(string) ? "''" : "0"));
                dataItem.InsertFieldList += string.Format("{0},", org.MasterPKFieldName);
            }


            dataItem.InsertFieldList += string.Format("{0},{1},", dataItem.TempRowNoColumnName, entryEntity.EntryPkFieldName);

            foreach (var field in this.Validation.FieldKeys)
            {
                var fieldItem = GetField(this.EntityKey, field, validateContext.BusinessInfo);
                if (fieldItem != null)
                {
                    // No comma follows the field whose key matches the last configured key
                    // (case-insensitively), so the column list and the CREATE TABLE body end
                    // without a trailing comma.
                    dataItem.InsertFieldList += string.Format("{0}{1}", fieldItem.FieldName, StringUtils.EqualsIgnoreCase(fieldItem.Key, this.Validation.FieldKeys.LastOrDefault()) ? string.Empty : ",");
                    strSql.AppendLine(string.Format("{0}{1}", fieldItem.ToDbStatement(), StringUtils.EqualsIgnoreCase(fieldItem.Key, this.Validation.FieldKeys.LastOrDefault()) ? string.Empty : ","));

                    // Locale fields and other fields are kept apart because they join to different
                    // tables in the conditions built below.
                    if (this.IsLocaleField(fieldItem))
                    {
                        dataItem.LocaleFields.Add(fieldItem);
                        dataItem.HasLocaleField = true;
                    }
                    else
                    {
                        dataItem.OtherFields.Add(fieldItem);
                    }
                }
            }
            strSql.AppendLine(string.Format(");"));

            foreach (var field in dataItem.LocaleFields)
            {
                // Conditions are joined with " AND " except after the last field, so a single
                // field gives "temp.FNAME=entry_L.FNAME ".
                dataItem.LocaleFieldJoinCondition += string.Format("{2}.{0}={3}.{0} {1} ", field.FieldName, field == dataItem.LocaleFields.LastOrDefault() ? string.Empty : " AND ",
                       dataItem.TempEntityTableName, dataItem.TempEntityLocaleTableName);
            }

            foreach (var field in dataItem.OtherFields)
            {
                dataItem.FieldJoinCondition += string.Format("{2}.{0}={3}.{0} {1} ", field.FieldName, field == dataItem.OtherFields.LastOrDefault() ? string.Empty : " AND ",
                       dataItem.TempEntityTableName, string.IsNullOrWhiteSpace(entryEntity.TableAlias) ? entryEntity.TableName : entryEntity.TableAlias);
            }

            if (dataItem.HasLocaleField)
            {
                dataItem.FieldWhereCondition += string.Format(" {0}.FLocaleID={1}",
                    dataItem.TempEntityLocaleTableName, CultureInfo.CurrentCulture.LCID);

            }
            return strSql.ToString();
        }


        /// <summary>
        /// Loads one DataTable row per entry row, with values in InsertFieldList order, and
        /// bulk-inserts them into the temp table.
        /// </summary>
        protected virtual string GetEntityInsertSql(Context ctx, ValidateContext validateContext, ExtendedDataEntity[] dataEntities, DataItem dataItem)
        {
            Entity entryEntity = GetEntity(this.EntityKey, validateContext.BusinessInfo);
            var form = validateContext.BusinessInfo.GetForm();

            DataTable sourceDataTable = new DataTable();
            // RemoveEmptyEntries drops any empty segment of InsertFieldList. Columns are added
            // without a type, so each one holds strings.
            var colList = dataItem.InsertFieldList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < colList.Length; i++)
            {
                sourceDataTable.Columns.Add(colList[i]);
            }
            sourceDataTable.BeginLoadData();

            int rowIndex = 0;
            foreach (ExtendedDataEntity extendedDataEntity in dataEntities)
            {
                List<object> rowValue = new List<object>();
                var currentkey = entryEntity.DynamicObjectType.PrimaryKey.GetValue<object>(extendedDataEntity.DataEntity);
                if (form.IsBaseDataTypeControl)
                {
                    var rootPkValue = currentkey;
                    // The master ID is used when the row's type has that property; otherwise the
                    // entry's own key is used in its place.
                    if (extendedDataEntity.DataEntity.DynamicObjectType.Properties.ContainsKey(form.MasterIdDynamicProperty.Name))
                    {
                        rootPkValue = form.MasterIdDynamicProperty.GetValue(extendedDataEntity.DataEntity);
                    }
                    rowValue.Add(Convert.ToString(rootPkValue));
                }

                // RowIndex is stored 1-based, so the first row gets 1.
                rowValue.Add(extendedDataEntity.RowIndex + 1);
                rowValue.Add(Convert.ToString(currentkey));

                foreach (var fieldKey in this.Validation.FieldKeys)
                {
                    Field field = GetField(this.EntityKey, fieldKey, validateContext.BusinessInfo);

                    if (field != null)
                    {
                        object fieldValue = this.GetFieldValue<object>(field, extendedDataEntity.DataEntity);
                        // Empty values become 0 for related flex group fields and a single space
                        // for all other fields, so no configured cell is left null or empty.
                        if (field is RelatedFlexGroupField && fieldValue.IsNullOrEmpty())
                            fieldValue = 0;
                        else if (fieldValue.IsNullOrEmpty())
                            fieldValue = " ";
                        rowValue.Add(Convert.ToString(fieldValue));
                    }
                }
                sourceDataTable.LoadDataRow(rowValue.ToArray(), true);
                rowIndex++;
            }
            sourceDataTable.EndLoadData();
            // BulkInserts uses the table name as its destination, so it must match the temp table
            // created earlier.
            sourceDataTable.TableName = dataItem.TempEntityTableName;

            DBUtils.BulkInserts(ctx, sourceDataTable);

            // Always returns an empty string; the caller ignores it.
            return "";

        }

        /// <summary>
        /// Builds the aggregate query whose rows Validate compares; each sum is aliased by the sum
        /// field's PropertyName.
        /// </summary>
        private string GetEntitySelectSql(Context ctx, ValidateContext validateContext, ExtendedDataEntity[] dataEntities, DataItem dataItem)
        {
            StringBuilder strSql = new StringBuilder();

            Field sumField = GetField(this.EntityKey, this.sumColumnKey, validateContext.BusinessInfo);

            if (ObjectUtils.IsNullOrEmpty(groupColumnKey))
            {
                // Without grouping this yields "select sum(temp.column) as PropertyName from
                // temp", which returns a single row for the whole bill.
                strSql.AppendLine(string.Format(" select sum({1}.{0}) as {2} \r\nfrom {1} ",
                sumField.FieldName, dataItem.TempEntityTableName, sumField.PropertyName));
            }
            else
            {
                // With grouping there is one row per distinct group value: the value sits under
                // the group field's FieldName and its sum under the sum field's PropertyName.
                Field groupField = GetField(this.EntityKey, groupColumnKey, validateContext.BusinessInfo);

                // A locale field is grouped from the temp table too, which already holds the row's
                // text value.
                strSql.AppendLine(string.Format(" select {0}, sum({1}) as {3} \r\nfrom {2} group by {0} "
                    , groupField.FieldName, sumField.FieldName, dataItem.TempEntityTableName, sumField.PropertyName));
                strSql.AppendLine(";");
            }
            return strSql.ToString();
        }

        /// <summary>
        /// Formats a value as a SQL literal followed by a comma. Value types are left unquoted and
        /// other values are put in single quotes, and any single quote is doubled in both cases:
        /// O'Neil becomes 'O''Neil',.
        /// </summary>
        private string ToSqlValueString(object fieldValue)
        {
            if (fieldValue is ValueType)
            {
                return string.Format("{0},", Convert.ToString(fieldValue).Replace("'", "''"));
            }
            return string.Format("'{0}',", Convert.ToString(fieldValue).Replace("'", "''"));
        }
    }
}
