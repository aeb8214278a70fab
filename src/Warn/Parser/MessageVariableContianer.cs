/*
 * Builds dictionaries of message-variable values for warning messages from two sources: the
 * warning solution's own data package and each row of the warning data source. Solution values are
 * computed lazily once through WarnSolutionVariables and combined with the warnVariables given to
 * the constructor. They are then combined into every data-source row's dictionary by
 * GetDataSourceRowVariables. Each row goes either to a report path, which reads DataRow columns as
 * text, or to a field-metadata path that can also add "_Code" and "_Value" companion keys. The
 * reader subclass tries display values from a VariableReaderContianer before falling back to the
 * base reading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Core.Report;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Core.Warn.Reader;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 消息变量容器
    /// </summary>
    public partial class MessageVariableContianer
    {
        /// <summary>
        /// 消息变量集合
        /// </summary>
        public VariableFieldCollection VariableFieldCollection { get; set; }

        /// <summary>
        /// 消息数据源元数据
        /// </summary>
        public FormMetadata WarnDataSourceMetadata { get; set; }

        /// <summary>
        /// 消息方案元数据
        /// </summary>
        public FormMetadata WarnSolutionMetadata { get; set; }

        /// <summary>
        /// 消息数据源元数据
        /// </summary>
        public BusinessInfo WarnDataSourceBusinessInfo
        {
            get
            {
                // Reads through WarnDataSourceMetadata on every access, so the metadata passed to
                // the constructor must not be null or this throws NullReferenceException.
                return WarnDataSourceMetadata.BusinessInfo;
            }
        }

        /// <summary>
        /// 消息方案元数据
        /// </summary>
        public BusinessInfo WarnSolutionBusinessInfo
        {
            get
            {
                return WarnSolutionMetadata.BusinessInfo;
            }
        }

        /// <summary>
        /// 消息方案实体数据包
        /// </summary>
        public DynamicObject WarnSolutionDynamicObject
        {
            get;
            set;
        }

        /// <summary>
        /// 方案变量字段值
        /// </summary>
        public VariableValueDictionary WarnSolutionVariables
        {
            get
            {
                // The cache is rebuilt whenever it is null or empty, so while a solution yields no
                // variables it is recomputed on each access. The constructor's warnVariables are
                // applied through MegertDictionary only when a rebuild happens.
                if (_warnSolutionVariables == null || _warnSolutionVariables.Count < 1)
                {
                    _warnSolutionVariables = this.GetWarnSolutionVariableValues();
                    WarnParserHelper.MegertDictionary(this._warnSolutionVariables, _warnVariables);
                }
                return _warnSolutionVariables;
            }
        }

        private VariableValueDictionary _warnSolutionVariables;

        private VariableValueDictionary _warnVariables;

        /// <summary>
        /// 获取消息方案数据参数
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetWarnSolutionVariables()
        {
            // Reading the property here triggers the lazy load above. Null values are stored as
            // empty strings, so callers always get a non-null string per key.
            VariableValueDictionary resultValue = this.WarnSolutionVariables;
            Dictionary<string, string> results = new Dictionary<string, string>();
           
            foreach (KeyValuePair<string, string> value in resultValue)
            {
                string systemValue = string.Empty;

                if (value.Value != null)
                {
                    systemValue = value.Value.ToString();
                }

                results[value.Key] = systemValue;
            }

            return results;
        }

        /// <summary>
        /// 获取消息方案变量值字段集合
        /// </summary>
        public WarnVariableField[] SolutionVariablieFields
        {
            // A new array is filtered out of VariableFieldCollection on every access; loops should
            // read it once.
            get { return VariableFieldCollection.Where(x => x.WarnVariableType == WarnVariableType.WarnSolution).ToArray(); }
        }
        /// <summary>
        /// 获取数据源变量值字段集合
        /// </summary>
        public WarnVariableField[] DataSouceVariablieFields
        {
            get { return VariableFieldCollection.Where(x => x.WarnVariableType == WarnVariableType.Warn).ToArray(); }
        }

        /// <summary>
        /// 消息变量值读取器
        /// </summary>
        public IVariableValueReader VariableValueReader { get; set; }

        /// <summary>
        /// 数据源动态表的查询信息,处理多语言，SelectKey的格式需要转换为 FormId_Key_IndexOfSelect形式
        /// </summary>
        public BusinessQueryInfo WarnDataSourceQueryInfo { get; set; }

        /// <summary>
        /// Arguments are stored without checks. LCID, Languaes, WarnSourcePKData,
        /// VariableValueReader and WarnDataSourceQueryInfo stay unset until the caller assigns
        /// them, and the paths that read them need that done first.
        /// </summary>
        public MessageVariableContianer(VariableValueDictionary warnVariables,VariableFieldCollection variableCollection,FormMetadata warnSolutionMetadata,FormMetadata warnDataSourceMetadata, DynamicObject warnSolutionDynamicObject)
        {
            this.VariableFieldCollection = variableCollection;
            this.WarnSolutionMetadata = warnSolutionMetadata;
            this.WarnDataSourceMetadata = warnDataSourceMetadata;
            this.WarnSolutionDynamicObject = warnSolutionDynamicObject;
            _warnVariables = warnVariables;
        }

        /// <summary>
        /// 语系ID
        /// </summary>
        public int? LCID { get; set; }

        /// <summary>
        /// 数据库已经配置的所有的语种
        /// </summary>
        public List<LanguageInfo> Languaes { get; set; }

        /// <summary>
        /// 解析多语言数据所需
        /// </summary>
        public DynamicDataDictionary WarnSourcePKData { get; set; }

        public VariableValueDictionary GetWarnSolutionVariableValues()
        {
            // Without a solution data package the result is an empty dictionary built with
            // Languaes. The data path instead builds its dictionary with the parameterless
            // constructor.
            if (WarnSolutionDynamicObject != null)
            {
                // Wrapping the package as a row lets solution variables go through the same
                // row-reading code as data-source rows, against the solution's business info.
                WarnRowData warnRowData = new WarnRowDynamicObject(WarnSolutionDynamicObject);
                VariableValueDictionary parameters = GetSolutionVariableValuesFromRowData(warnRowData, this.SolutionVariablieFields, this.WarnSolutionBusinessInfo);
                return parameters;
            }
            return new VariableValueDictionary(this.Languaes);
        }

        /// <summary>
        /// 解析单行变量,包含消息数据源数据和消息方案数据
        /// </summary>
        public VariableValueDictionary GetDataSourceRowVariables(WarnRowData rowData)
        {
            // Data-source variables are read first, and solution values are then combined in
            // through MegertDictionary, which decides how clashing keys resolve.
            VariableValueDictionary parameters = GetVariableValuesFromRowData(rowData, this.DataSouceVariablieFields, this.WarnDataSourceBusinessInfo);
            WarnParserHelper.MegertDictionary(parameters, this.WarnSolutionVariables);

            return parameters;
        }

        /// <summary>
        /// 解析单行变量,包含消息数据源数据和消息方案数据
        /// </summary>
        public VariableValueDictionary GetDataSourceRowVariables(WarnRowData rowData, WarnVariableField[] messageVariablies)
        {
            // Same as the overload above, but reads only the given variables instead of every
            // data-source variable.
            VariableValueDictionary parameters = GetVariableValuesFromRowData(rowData, messageVariablies, this.WarnDataSourceBusinessInfo);
            WarnParserHelper.MegertDictionary(parameters, this.WarnSolutionVariables);

            return parameters;
        }

        /// <summary>
        ///解析单行变量，根据数据源为动态表或报表做区分
        /// </summary>
        public VariableValueDictionary GetVariableValuesFromRowData(WarnRowData rowData, WarnVariableField[] messageVariablies, BusinessInfo info)
        {
            // Only WarnRowDataRow rows carry a DataRow and take the report path; every other row
            // type is read through the field metadata.
            if (rowData is WarnRowDataRow)
                return GetVariableValuesFromReportRowData(rowData, messageVariablies);
            else
                return GetVariableValuesFromNomalRowData(rowData, messageVariablies, info);
        }

        /// <summary>
        /// 解析消息方案单行变量
        /// </summary>
        public virtual VariableValueDictionary GetSolutionVariableValuesFromRowData(WarnRowData rowData,
            WarnVariableField[] messageVariablies, BusinessInfo info)
        {
            //先解析所有字段单行变量值
            VariableValueDictionary parameters = new VariableValueDictionary();
            foreach (WarnVariableField veriableField in messageVariablies)
            {
                string field = veriableField.Field;
                // Keys are the variable key wrapped in braces, e.g. key Amount gives "{Amount}".
                string key = string.Format("{{{0}}}", veriableField.Key);

                object value = GetSolutionVariableValueFromRowData(rowData, veriableField, key);
                // For base-data fields the value read first is kept under the key plus "_Code",
                // e.g. "{Customer}_Code". The main key then takes the referenced object's value.
                if (veriableField.FormField is BaseDataField)
                {
                    parameters.Set(key + "_Code", value);
                    value = BaseFieldVariableValueReader.GetRefObjectValue(rowData, veriableField.FormField as BaseDataField);
                }
                parameters.Set(key, value);
            }
            return parameters;
        }

        /// <summary>
        /// 普通表的字段变量值
        /// </summary>
        public virtual VariableValueDictionary GetVariableValuesFromNomalRowData(WarnRowData rowData, WarnVariableField[] messageVariablies, BusinessInfo info)
        {
            //先解析所有字段单行变量值
            VariableValueDictionary parameters = new VariableValueDictionary();
            foreach (WarnVariableField veriableField in messageVariablies)
            {
                string field = veriableField.Field;
                string key = string.Format("{{{0}}}", veriableField.Key);

                // This is a virtual hook; the reader subclass returns a display value here when
                // one is available.
                object value = GetVariableValueFromRowData(rowData, veriableField, key);
                // For bill-type fields, the raw id under FieldName is matched case-insensitively
                // against each BillTypeInfo entry's Id, e.g. row id "abc" matches Id "ABC". On a
                // match, both the main key and "_Code" key get the entry's Name. With no match or
                // no entries, the main key keeps the value read above and no "_Code" key is added.
                if (veriableField.FormField is BillTypeField)
                {
                    string strBillTypeId = string.Empty;
                    // A field absent from the row leaves the id as an empty string.
                    if (rowData.IsExistsField(veriableField.FieldName))
                    {
                        strBillTypeId = ObjectUtils.GetString(rowData[veriableField.FieldName]);
                    }
                    //单据类型字段 
                    if (veriableField.FormField as BillTypeField is BillTypeField
                        && (veriableField.FormField as BillTypeField).BillTypeInfo.Count > 0)
                    {
                        List<DynamicObject> billTypeInfo = (veriableField.FormField as BillTypeField).BillTypeInfo;
                        foreach (DynamicObject billType in billTypeInfo)
                        {
                            // 在此增加key
                            if (StringUtils.EqualsIgnoreCase(Kingdee.BOS.Util.ObjectUtils.GetString(billType["Id"]), strBillTypeId))
                            {
                                value = billType["Name"];
                                parameters.Set(key + "_Code", Kingdee.BOS.Util.ObjectUtils.GetString(billType["Name"]));
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (veriableField.FormField is BaseDataField)
                    {
                        // The raw row value goes under "_Code" and the main key takes the
                        // referenced object's value, as in the solution path.
                        object codeValue = GetValueFromRowData(rowData, veriableField);
                        parameters.Set(key + "_Code", codeValue);
                        value = BaseFieldVariableValueReader.GetRefObjectValue(rowData, veriableField.FormField as BaseDataField);
                    }
                    if (veriableField.FormField != null)
                    {
                        // This check runs for base-data fields too, so one variable can yield both
                        // "_Code" and "_Value" keys. VariableValueReader is dereferenced here and
                        // must be set. The "_Value" key is added only when TryGetValue succeeds.
                        if ((veriableField.FormField.FieldType == 56 ||
                            veriableField.FormField.FieldType == 106)
                            && (veriableField.FormField).ElementType != 16)
                        {
                            object realValue = null;
                            if (this.VariableValueReader.TryGetValue(rowData, veriableField, out realValue))
                            {
                                parameters.Set(key + "_Value", realValue);
                            }
                        }
                    }
                }
                // The main key is written last, so a bill-type name or referenced value chosen
                // above replaces the raw value.
                parameters.Set(key, value);
            }
            return parameters;
        }

        /// <summary>
        /// 解析消息数据源单行变量
        /// </summary>
        public virtual object GetVariableValueFromRowData(WarnRowData rowData, WarnVariableField veriableField, string key)
        {
            // The base behaviour reads the raw row value; key is not used here but is passed on to
            // overrides.
            return GetValueFromRowData(rowData, veriableField);
        }

        /// <summary>
        /// 解析报表消息数据源单行变量
        /// </summary>
        /// <returns></returns>
        protected virtual VariableValueDictionary GetVariableValuesFromReportRowData(WarnRowData rowData, WarnVariableField[] veriableFields)
        {
            VariableValueDictionary parameters = new VariableValueDictionary();
            DataRow reportRow = ((WarnRowDataRow)rowData).DataRow;

            // Variables with a MessageVeriable take both the column name and the key from it
            // instead of from the variable itself.
            foreach (WarnVariableField veriableField in veriableFields)
            {

                string field = veriableField.Field;
                string key = string.Empty;

                key = string.Format("{{{0}}}", veriableField.Key);
                if (veriableField.MessageVeriable != null)//带主字段的动态表类型
                {
                    field = veriableField.MessageVeriable.FiledName;
                    key = string.Format("{{{0}}}", veriableField.MessageVeriable.Key);
                }
                // Columns missing from the row's table are skipped, so no key is set for them at
                // all, not even an empty one.
                if (reportRow.Table.Columns.Contains(field))
                {
                    string systemValue = string.Empty;
                    // A DataRow cell holds DBNull.Value rather than null, so the ?? fallback does
                    // not apply. DBNull.ToString() still yields an empty string.
                    systemValue = (reportRow[field] ?? "").ToString();
                    parameters.Set(key, systemValue);
                }
            }
            return parameters;
        }

        /// <summary>
        /// 尝试获取多语言对象
        /// </summary>
        /// <param name="rowData"></param>
        /// <param name="field"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool TryGetMultiLangValue(WarnRowData rowData, MultiLangTextField field, out object obj)
        {
            // Each lookup in the chain returns false at the first gap: no PK data, no PK column in
            // the row, no cached row for that PK, no matching entity row, or a value that is not a
            // LocaleValue. Only when every step succeeds is obj set.
            obj = null;
            if (this.WarnSourcePKData == null)
            {
                return false;
            }
            if (!rowData.IsExistsField(WarnSourcePKData.PKFieldName))
            {
                return false;
            }
            string pkId = rowData[this.WarnSourcePKData.PKFieldName].ToString();
            WarnRowData warnRowData = WarnSourcePKData.Get(pkId);
            if (warnRowData == null)
            {
                return false;
            }
            WarnRowData entityRowData = GetEntityRowData(field, rowData, warnRowData);
            if (entityRowData == null || !entityRowData.IsExistsField(field.PropertyName))
            {
                return false;
            }
            LocaleValue localeValue = entityRowData[field.PropertyName] as LocaleValue;
            if (localeValue == null)
            {
                return false;
            }
            obj = localeValue;
            return true;
        }
        private WarnRowData GetEntityRowData(MultiLangTextField field, WarnRowData sourceRowData, WarnRowData rowData)
        {
            // Fields with no entity or on the root entity read straight from the cached row.
            // Entry-level fields need the matching entry row found below.
            if (field.Entity == null
                || StringUtils.EqualsIgnoreCase(field.Entity.EntryName, this.WarnDataSourceBusinessInfo.RootTable.Entity.EntryName))
            {
                return rowData;
            }

            // Entry data under the entry name must be a DynamicObjectCollection with at least one
            // item; anything else counts as not found.
            DynamicObjectCollection entityData = rowData[field.Entity.EntryName] as DynamicObjectCollection;
            if (entityData == null || entityData.Count < 1)
            {
                return null;
            }
            SelectField selectField = null;
            if (this.WarnDataSourceQueryInfo != null)
            {
                //注意RelatedField没有PropertyName,不能先取PropertyName再取SelectKey
                string selectKey = BusinessQueryInfo.GetEntityPkFieldNameSelectKey(field.Entity.Key, field.Entity.EntryPkFieldName);
                selectField = this.WarnDataSourceQueryInfo.GetSelectField(selectKey);
            }
            // Without WarnDataSourceQueryInfo, selectField stays null and the outcome rests on how
            // VariableReaderHelper.GetValueString treats it. A blank key ends the search with
            // null.
            string pkIdValue = VariableReaderHelper.GetValueString(selectField, sourceRowData);
            if (pkIdValue.IsNullOrEmptyOrWhiteSpace())
            {
                return null;
            }

            // The primary-key property name comes from the first entry's type and is used for
            // every entry.
            string pkName = (entityData.First().DynamicObjectType.PrimaryKey as DynamicMetadata).Name;
            foreach (WarnRowData entryRow in new WarnDynamicObjectCollection(entityData).Rows)
            {
                object entryKValue = entryRow.Get(pkName);
                // The comparison uses exact string equality after ToString, e.g. an entry key 1001
                // matches pkIdValue "1001".
                if (entryKValue != null && entryKValue.ToString() == pkIdValue)
                {
                    return entryRow;
                }
            }
            return null;
        }

        /// <summary>
        /// 属性字段读取
        /// </summary>
        /// <param name="rowData"></param>
        /// <param name="veriableField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private object GetBasePropertyFieldValue(WarnRowData rowData,WarnVariableField veriableField, object value)
        {
            // The value is replaced only when the field is a BasePropertyField controlled by a
            // BaseDataField, and the row has a "<control key>_Ref" column, e.g. control key
            // FCustomerId needs "FCustomerId_Ref". Otherwise the passed value comes back
            // unchanged.
            BasePropertyFieldVariableReader reader = new BasePropertyFieldVariableReader();
            BasePropertyField propertyField = veriableField.FormField as BasePropertyField;
            if (propertyField != null)
            {
                BaseDataField baseDatafield = propertyField.ControlField as BaseDataField;
                if (baseDatafield != null)
                {
                    if (rowData.IsExistsField(baseDatafield.Key + "_Ref"))
                    {
                        value = reader.GetPropertyFieldValue(rowData, baseDatafield, propertyField);
                    }
                }
            }
            return value;
        }
    }

    /// <summary>
    /// 消息变量容器
    /// </summary>
    public class MessageVariableReaderContianer : MessageVariableContianer
    {
        /// <summary>
        /// 解析帮助类
        /// </summary>
        public VariableReaderContianer VariableReaderContianer
        {
            // Passed to VariableReaderUtils.TryGetDisplayValue when reading data-source rows.
            get;
            set;
        }

        public MessageVariableReaderContianer(VariableValueDictionary warnVariables, VariableFieldCollection variableCollection, FormMetadata warnSolutionMetadata, FormMetadata warnDataSourceMetadata, DynamicObject warnSolutionDynamicObject)
            : base(warnVariables,variableCollection, warnSolutionMetadata, warnDataSourceMetadata, warnSolutionDynamicObject)
        {
        }

        public override object GetSolutionVariableValueFromRowData(WarnRowData rowData, WarnVariableField veriableField, string key)
        {
            return base.GetSolutionVariableValueFromRowData(rowData, veriableField, key);
        }

        public override object GetVariableValueFromRowData(WarnRowData rowData, WarnVariableField veriableField, string key)
        {

            object value = null;
            // A display value from the reader container takes priority; the raw row value is read
            // only when TryGetDisplayValue fails.
            if (VariableReaderUtils.TryGetDisplayValue(VariableReaderContianer, rowData, veriableField, out value))
            {
                return value;
            }
            return base.GetVariableValueFromRowData(rowData, veriableField, key);
        }

        /// <summary>
        /// Produces the same keys and values as the base report path: column text per variable,
        /// with missing columns skipped.
        /// </summary>
        protected override VariableValueDictionary GetVariableValuesFromReportRowData(WarnRowData rowData, WarnVariableField[] veriableFields)
        {
            VariableValueDictionary parameters = new VariableValueDictionary();
            DataRow reportRow = ((WarnRowDataRow)rowData).DataRow;

            foreach (WarnVariableField veriableField in veriableFields)
            {

                string field = veriableField.Field;
                string key = string.Empty;

                key = string.Format("{{{0}}}", veriableField.Key);
                if (veriableField.MessageVeriable != null)//带主字段的动态表类型
                {
                    field = veriableField.MessageVeriable.FiledName;
                    key = string.Format("{{{0}}}", veriableField.MessageVeriable.Key);
                }
                if (reportRow.Table.Columns.Contains(field))
                {
                    string systemValue = string.Empty;
                    systemValue = (reportRow[field] ?? "").ToString();
                    parameters.Set(key, systemValue);
                }
            }
            return parameters;
        }

    }
}
