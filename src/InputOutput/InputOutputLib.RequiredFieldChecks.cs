/*
 * Validates an import data set, one DataTable per tab, against form metadata in BusinessInfo
 * before data is imported. Each column must resolve to a field: base data and bill type columns
 * may be followed by a paired "#Name" column, and flex group columns must name one dimension each.
 * Header document numbers must be all filled or all blank, and the main organization column must
 * exist and be filled in every row. Failures are appended as unsuccessful OperateResult entries to
 * a shared IOperationResult rather than thrown. Unresolved column names are only logged.
 * CheckTheFiedlRequired chains NotRequireField, InitPropterty and InitCheckDelegate to test
 * whether one field value on a DynamicObject is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Cvp.Mk;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.InputOutput
{
    public partial class InputOutputLib : IInOutDataService
    {
        private const int SubDetailElementType = 34;
        private const int ButtonColumnElementType = 12;

        private ConcurrentDictionary<string, List<AbstractCvpMkService>> dicService = new ConcurrentDictionary<string, List<AbstractCvpMkService>>();
        private long? _mainOrgId = null;
        private List<NumberAndIDMap> _numAndIDMapList = new List<NumberAndIDMap>();
        private Dictionary<Field, DynamicObject[]> _flexDicList = new Dictionary<Field, DynamicObject[]>();

        /// <summary>
        /// Each field of the related flex business info, except FOpCode, needs a column named
        /// "&lt;groupKey&gt;#&lt;dimensionKey&gt;", compared case-insensitively. For example, group
        /// FLoc with dimensions FA and FB needs columns FLoc#FA and FLoc#FB, and each missing one
        /// adds its own failure. The field must be a RelatedFlexGroupField, because the cast result
        /// is used without a null check.
        /// </summary>
        private void FlexFieldMustInputCheck(IOperationResult result, DataTable dataTable, List<DataColumn> columns, Field field) {
            RelatedFlexGroupField flexGroup = field as RelatedFlexGroupField;
            BusinessInfo info = flexGroup.RelateFlexBusinessInfo;

            foreach (Field f in info.GetFieldList()) {
                if (StringUtils.EqualsIgnoreCase(f.Key, "FOpCode")) {
                    continue;
                }
                string flexkey = string.Format("{0}#{1}", field.Key, f.Key);
                bool exist = columns.Any(p => StringUtils.EqualsIgnoreCase(p.ColumnName, flexkey));
                if (!exist) {
                    result.OperateResult.Add(new OperateResult() {
                        Name = ResManager.LoadKDString("模板合法性校验", "002002030001915", SubSystemType.BOS),
                        Message = string.Format(ResManager.LoadKDString("页签{0}，维度关联字段{1}，维度{2}必须引入", "002002030007858", SubSystemType.BOS), dataTable.TableName, field.Name.ToString(), f.Name.ToString()),
                        SuccessStatus = false
                    });
                }
            }
        }

        private void MultiLangTextFieldMustInputCheck(IOperationResult result, DataTable dataTable, List<DataColumn> columns, Field field) {
            var multiField = field as MultiLangTextField;
            var fieldKey = multiField.Key;

            // Only the text before the first '#' is compared, so a plain "FName" column and a
            // suffixed "FName#xx" column both satisfy the requirement. When none matches, a single
            // failure is reported.
            bool exist = columns.Any(p => StringUtils.EqualsIgnoreCase(p.ColumnName.Split(new char[] {'#'})[0], fieldKey));
            if (!exist) {
                result.OperateResult.Add(new OperateResult() {
                    Name = ResManager.LoadKDString("模板合法性校验", "002002030001915", SubSystemType.BOS),
                    Message = string.Format(ResManager.LoadKDString("页签{0}，缺少必须引入的列{1}", "002002030007855", SubSystemType.BOS), dataTable.TableName, field.Key),
                    SuccessStatus = false
                });
            }
        }

        /// <summary>
        /// Adds a failure when the field's owning entity key differs from entryKey, ignoring case.
        /// The message names the expected tab as "EntityName(EntityKey)".
        /// </summary>
        private void CheckFieldEntry(string entryKey, Field field, ref IOperationResult result, string tableName) {
            if (!field.Entity.Key.Equals(entryKey, StringComparison.OrdinalIgnoreCase)) {
                result.OperateResult.Add(new OperateResult() {
                    Name = ResManager.LoadKDString("模板合法性校验", "002002030001915", SubSystemType.BOS),
                    Message = string.Format(ResManager.LoadKDString("页签{0}，列{1}应该属于页签{2}", "002002030007861", SubSystemType.BOS), tableName, field.Key, string.Format("{0}({1})", field.Entity.Name, field.Entity.Key)),
                    SuccessStatus = false
                });
            }
        }

        private void CheckillegalField(BusinessInfo info, Field field, ref IOperationResult result, string columnName, string tableName) {

            bool isIllegal = false;
            string message = string.Empty;
            // Must-import fields are never reported here, even when they are not exportable or
            // their template control forbids them.
            if (MustImportField(info, field))
                return;
            if (InputOutputHelper.NotExportField(field)) {
                message = string.Format(ResManager.LoadKDString("页签{0}，{1}是禁止引入的字段类型，引入文件中不允许包含此列！", "002002030007864", SubSystemType.BOS), tableName, field.Name);
                isIllegal = true;
            }
            // When both tests hold, this message replaces the previous one, and still only one
            // failure is added.
            if (!field.IsExportFieldTemplateControl()) {
                message = string.Format(ResManager.LoadKDString("页签{0}，{1}的功能控制项，明确配置了不允许引入，引入文件中不允许包含此列！", "002002030007867", SubSystemType.BOS), tableName, field.Name);
                isIllegal = true;
            }

            if (isIllegal) {
                result.OperateResult.Add(new OperateResult() {
                    Name = ResManager.LoadKDString("模板合法性校验", "002002030001915", SubSystemType.BOS),
                    Message = message,
                    SuccessStatus = false
                });
            }
        }

        /// <summary>
        /// Walks the data columns and skips the leading columns: two by default, or one for an
        /// entity whose ElementType is SubDetailElementType. A null entry, meaning the tab matches
        /// no entity, uses the default of two. The field key is the text before the first '#'.
        /// </summary>
        public void CheckErrField(Entity entry, DataTable dt, BusinessInfo businessInfo, ref IOperationResult result) {
            int firstDataColumn = 2;
            if (entry != null && entry.ElementType == SubDetailElementType) {
                firstDataColumn = 1;
            }
            for (int colIndex = firstDataColumn; colIndex < dt.Columns.Count; colIndex++) {
                string columnName = dt.Columns[colIndex].ColumnName;
                if (columnName == FormConst.ExcelRowIndex) {
                    continue;
                }
                string fieldKey = columnName.Split('#')[0];
                var field = businessInfo.GetField(fieldKey);
                // An unknown column key is only logged and is not added to the result, so it does
                // not fail validation.
                if (field == null) {
                    var title = ResManager.LoadKDString("模板合法性校验", "002002030001915", SubSystemType.BOS);
                    var content = string.Format(ResManager.LoadKDString("页签{0}，列{1}的名称无效，在元数据中找不到对应的字段！", "002002030007870", SubSystemType.BOS), dt.TableName, columnName);
                    Logger.Info("ImportData", string.Format("{0}:{1}", title, content));
                }
                else {
                    if (field is BaseDataField || field is BillTypeField) {
                        var nameColumnName = string.Format("{0}#Name", field.Key);
                        // The paired "<key>#Name" column is consumed only when it comes
                        // immediately after the key column. Otherwise the next column is examined
                        // on its own.
                        if (colIndex + 1 < dt.Columns.Count && nameColumnName.Equals(dt.Columns[colIndex + 1].ColumnName, StringComparison.OrdinalIgnoreCase)) {
                            colIndex += 1;
                        }
                    }
                    else if (field is RelatedFlexGroupField) {
                        // FlexFieldCheck moves colIndex by ref and leaves it one column before the
                        // next unrelated column, so this loop's own increment lands on that
                        // column.
                        FlexFieldCheck(dt, field, ref colIndex, result);
                    }

                }
            }
        }

        /// <summary>
        /// Consumes consecutive columns whose prefix before '#' equals the group key. Trace with
        /// columns [FLoc#FStock, FLoc#FStock#Name, FQty], where FStock is base data: the first
        /// column has two parts and the Name column follows, so colIndex moves by one and then by
        /// one more, to FQty. FQty has a different prefix, so colIndex steps back to the Name
        /// column, and the caller's increment then resumes at FQty.
        /// </summary>
        private void FlexFieldCheck(DataTable dt, Field field, ref int colIndex, IOperationResult result) {
            RelatedFlexGroupField relatedFlexField = field as RelatedFlexGroupField;
            BusinessInfo relBusinessInfo = relatedFlexField.RelateFlexBusinessInfo;
            int count = 0;
            while (colIndex < dt.Columns.Count) {
                // Caps the loop at Columns.Count + 1 passes, independent of how colIndex advances.
                if (count > dt.Columns.Count) {
                    break;
                }
                count++;
                string value = dt.Columns[colIndex].ColumnName;
                string[] flexValue = value.Split('#');
                string fieldKey = flexValue[0];
                if (!string.Equals(fieldKey, relatedFlexField.Key, StringComparison.OrdinalIgnoreCase)) {
                    // Steps back one so that the caller's for-loop increment resumes exactly at
                    // this non-matching column.
                    colIndex = colIndex - 1;
                    break;
                }
                if (flexValue.Length <= 1) {
                    result.OperateResult.Add(new OperateResult() {
                        Name = ResManager.LoadKDString("模板合法性校验", "002002030001915", SubSystemType.BOS),
                        Message = string.Format(ResManager.LoadKDString("页签{0}，列{1}, 维度关联字段，需明确其指向的维度！", "002002030007873", SubSystemType.BOS), dt.TableName, value),
                        SuccessStatus = false
                    });

                    colIndex = colIndex + 1;
                }
                else if (flexValue.Length > 2) {
                    result.OperateResult.Add(new OperateResult() {
                        Name = ResManager.LoadKDString("模板合法性校验", "002002030001915", SubSystemType.BOS),
                        Message = string.Format(ResManager.LoadKDString("页签{0}，列{1}，维度关联字段的维度{2}不是基础资料！", "002002030007876", SubSystemType.BOS), dt.TableName, value, flexValue[1]),
                        SuccessStatus = false
                    });

                    colIndex = colIndex + 1;
                }
                else {
                    string secondFieldKey = flexValue[1];
                    Field secondField = relBusinessInfo.GetField(secondFieldKey);
                    // An unknown dimension is reported, but the column is still consumed by the
                    // increment below.
                    if (secondField == null) {
                        result.OperateResult.Add(new OperateResult() {
                            Name = ResManager.LoadKDString("模板合法性校验", "002002030001915", SubSystemType.BOS),
                            Message = string.Format(ResManager.LoadKDString("页签{0}，列{1}，维度关联字段，指向的维度{2}在元数据中找不到！", "002002030007879", SubSystemType.BOS), dt.TableName, value, flexValue[1]),
                            SuccessStatus = false
                        });
                    }
                    else {
                        if (secondField is BaseDataField) {
                            string nameColumnName = string.Format("{0}#{1}#{2}", relatedFlexField.Key, secondField.Key, "Name");
                            if (colIndex + 1 < dt.Columns.Count && StringUtils.EqualsIgnoreCase(nameColumnName, dt.Columns[colIndex + 1].ColumnName)) {
                                colIndex = colIndex + 1;
                            }
                        }

                    }
                    colIndex = colIndex + 1;
                }
            }
        }

        /// <summary>
        /// Counts blank and non-blank document numbers, and fails unless one of the counts equals
        /// the row count. Example: 5 rows with 3 filled and 2 blank gives 2 ≠ 5 and 3 ≠ 5, so one
        /// failure is added. An empty table gives 0 = 0, which passes. The column must exist,
        /// because rows are indexed by the field key.
        /// </summary>
        private void CheckBillNo(DataTable dt, BusinessInfo businessInfo, IOperationResult result) {
            Field billNoField = businessInfo.GetBillNoField();

            if (billNoField != null) {
                var emptyCount = dt.Rows.Cast<DataRow>().Count(p => ObjectUtils.IsNullOrEmptyOrWhiteSpace(p[billNoField.Key]));
                var uCount = dt.Rows.Cast<DataRow>().Count(p => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(p[billNoField.Key]));


                var count = dt.Rows.Count;
                if (emptyCount != count && uCount != count) {
                    result.OperateResult.Add(new OperateResult() {
                        Name = ResManager.LoadKDString("模板合法性校验", "002002030001915", SubSystemType.BOS),
                        Message = ResManager.LoadKDString("单据编号字段必须全部填写或者全部不填写！", "002002030007882", SubSystemType.BOS),
                        SuccessStatus = false
                    });
                }
            }
        }

        /// <summary>
        /// Returns true when the field's value on obj counts as empty. Button columns always return
        /// false, so they never count as empty. Fields with a non-simple property cause
        /// InitPropterty to throw.
        /// </summary>
        private bool CheckTheFiedlRequired(Field field, DynamicObject obj) {
            if (NotRequireField(field) ) {
                return false;
            }

            DynamicProperty vProperty = InitPropterty(field);
            Func<object, bool> vCheckDelegate = InitCheckDelegate(vProperty);
            return vCheckDelegate(vProperty.GetValue(obj));
        }

        /// <summary>
        /// 字段不需要检查(快捷按钮列不需要检查是否为空)
        /// </summary>
        private bool NotRequireField(Field field) {
            if (field.ElementType == ButtonColumnElementType) return true;

            return false;
        }

        private DynamicProperty InitPropterty(Field field) {
            DynamicProperty property;

            // Base data and flex group fields are tested through their RefIDDynamicProperty rather
            // than their main property.
            if (field is BaseDataField) {
                property = ((BaseDataField)field).RefIDDynamicProperty;
            }
            else if (field is RelatedFlexGroupField) {
                property = ((RelatedFlexGroupField)field).RefIDDynamicProperty;
            } else {
                property = field.DynamicProperty;

                // Only simple properties can be compared against an empty value, so any other
                // property type aborts with an ApplicationException.
                if (!(property is ISimpleProperty)) {
                    throw new ApplicationException(string.Format(ResManager.LoadKDString("进行字段必填校验的字段“{0}”不是简单类型。", "002002030002398", SubSystemType.BOS), field.Name));
                }
            }

            return property;
        }

        /// <summary>
        /// Picks an emptiness test from the property's runtime type. Strings count as empty when
        /// null or whitespace, and reference types not handled otherwise count as empty only when
        /// null.
        /// </summary>
        private Func<object, bool> InitCheckDelegate(DynamicProperty vProperty) {
            Func<object, bool> vCheckDelegate;

            if (vProperty.PropertyType == typeof(string)) {
                vCheckDelegate = p => string.IsNullOrWhiteSpace((string)p);
            }
            else if (vProperty.PropertyType.IsValueType) {
                // The default is created once per delegate. An int, decimal or long is empty at 0,
                // and a bool is empty at false. A Nullable<T> is empty at null, because
                // Activator.CreateInstance returns null for it.
                object defaultValue = Activator.CreateInstance(vProperty.PropertyType);
                vCheckDelegate = p => {
                    return object.Equals(p, defaultValue);
                };
            }
            else if (typeof(LocaleValue).IsAssignableFrom(vProperty.PropertyType)) {
                vCheckDelegate = p => {
                    LocaleValue lv = (LocaleValue)p;

                    if (lv == null) {
                        return true;
                    }

                    // Apart from null, a LocaleValue counts as empty when its string conversion is
                    // null or whitespace.
                    return string.IsNullOrWhiteSpace((string)lv);
                };

            }
            else {
                vCheckDelegate = p => {
                    return p == null;
                };
            }

            return vCheckDelegate;
        }

        /// <summary>
        /// Returns true when the entity's row requirement is met. SubDetailElementType entities and
        /// entities with MustInput other than 1 always pass. With MustInput equal to 1, at least
        /// one row is needed. The property value must be a DynamicObjectCollection, because the
        /// cast result is used without a null check.
        /// </summary>
        private bool CheckEntityRequired(Entity entity, DynamicObject obj) {
            if (entity.ElementType == SubDetailElementType) {
                return true;//绑单网格，排除检查
            }

            if (entity.MustInput == 1) {
                DynamicObjectCollection dyCollection = entity.DynamicProperty.GetValue(obj) as DynamicObjectCollection;
                if (dyCollection.Count > 0) {
                    return true;
                }

                return false;
            }

            return true;
        }

        private void CheckMainOrgFieldValue(DataSet dataSet, BusinessInfo businessInfo, ref IOperationResult result) {
            OrgField orgField = businessInfo.MainOrgField;
            if (orgField == null) {
                return;
            }
            // The main organization is looked for only on the tab of the first entity, Entrys[0],
            // matched by the entity key derived from the tab name.
            var mEntity = businessInfo.Entrys[0];
            DataTable toValidateDt = null;

            foreach (DataTable dt in dataSet.Tables) {
                var entityKeyFromTableName = InputOutputHelper.GetEntityKeyFromTableName(dt.TableName);
                if (string.Equals(mEntity.Key, entityKeyFromTableName, StringComparison.OrdinalIgnoreCase)) {
                    toValidateDt = dt;
                    break;
                }
            }

            if (toValidateDt == null) {
                result.OperateResult.Add(new OperateResult() {
                    Message = string.Format(ResManager.LoadKDString("未能寻找到主业务组织字段({0})所在的页签！", "002002030007885", SubSystemType.BOS), orgField.Name),
                    MessageType = MessageType.Normal,
                    Name = orgField.Name,
                    SuccessStatus = false
                });
                return;
            }

            if (toValidateDt != null && !toValidateDt.Columns.Contains(orgField.Key)) {
                result.OperateResult.Add(new OperateResult() {
                    Message = string.Format(ResManager.LoadKDString("必须引入主业务组织({0})！", "002002030007888", SubSystemType.BOS), orgField.Name),
                    MessageType = MessageType.Normal,
                    Name = orgField.Name,
                    SuccessStatus = false
                });
                return;
            }

            // Despite its name, this flag is true when any row's organization value is blank. That
            // adds one failure, however many rows are blank.
            var hasMainOrgData = toValidateDt.Rows.Cast<DataRow>().Any(p => ObjectUtils.IsNullOrEmptyOrWhiteSpace(p[orgField.Key]));
            if (hasMainOrgData) {
                result.OperateResult.Add(new OperateResult() {
                    Message = ResManager.LoadKDString("引入数据中主业务数据不能为空！", "002002030007891", SubSystemType.BOS),
                    MessageType = MessageType.Normal,
                    Name = orgField.Name,
                    SuccessStatus = false
                });
            }
        }

        /// <summary>
        /// Required fields are always imported and exported, except the form's primary key.
        /// </summary>
        private bool MustImportField(BusinessInfo info, Field field) {
            // The field whose FieldName matches the form's PkFieldName is excluded even when it is
            // marked as must-input.
            return field.IsMustInput() && !StringUtils.EqualsIgnoreCase(field.FieldName, info.GetForm().PkFieldName);
        }

        /// <summary>
        /// Checks each tab against the entity it is named after: every column must name a field,
        /// and on the header tab the document numbers must be all filled or all blank.
        /// </summary>
        private void CheckDataSetData(DataSet dataSet, BusinessInfo businessInfo, ref IOperationResult result) {
            foreach (DataTable dt in dataSet.Tables) {
                string entityKey = InputOutputHelper.GetEntityKeyFromTableName(dt.TableName);
                Entity entry = businessInfo.Entrys.FirstOrDefault(e => StringUtils.EqualsIgnoreCase(e.Key, entityKey));
                // Column checks run on every tab, including tabs whose name matches no entity;
                // there, entry is null and two leading columns are skipped.
                CheckErrField(entry, dt, businessInfo, ref result);
                Field billNoField = businessInfo.GetBillNoField();
                // The document number check runs only on the header tab and only when its column
                // is present. This guard is needed because CheckBillNo indexes rows by that
                // column.
                if (entry != null && entry == businessInfo.Entrys[0] && billNoField != null && dt.Columns.Contains(billNoField.Key)) {
                    CheckBillNo(dt, businessInfo, result);
                }
            }
        }
    }
}
