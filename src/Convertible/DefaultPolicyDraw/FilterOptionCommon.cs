/*
 * Turns the values of one target bill into a filter clause over the source form, so that matching
 * source rows can be queried. The constructor fixes the target data and both business infos.
 * BuildFilterSQL walks each field map, finds the source field with GetSourceField and reads the
 * target value with GetTargetFieldValue, from the header or from the first entry row. It converts
 * that value by field type and emits one SQL condition per map. Conditions are joined with AND
 * into a parameter for the source form, and quoted literals pass through EscapeSqlValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    /// <summary>
    /// 单据转换公共条件映射方法
    /// </summary>
    internal class FilterOptionCommon
    {
        /// <summary>
        /// Target bill whose field values become the filter values; it is read and not changed.
        /// </summary>
        DynamicObject _targetData;
        /// <summary>
        /// 下推源
        /// </summary>
        BusinessInfo _sourceBusinessInfo;
        /// <summary>
        /// 下推目标
        /// </summary>
        BusinessInfo _targetBusinessInfo;
        internal FilterOptionCommon(DynamicObject targetData, BusinessInfo sourceBusinessInfo, BusinessInfo targetBusinessInfo)
        {
            _targetData = targetData;
            _sourceBusinessInfo = sourceBusinessInfo;
            _targetBusinessInfo = targetBusinessInfo;
        }
        /// <summary>
        /// 动态构建过滤条件
        /// </summary>
        /// <param name="filterMaps"></param>
        /// <returns></returns>
        internal QueryBuilderParemeter BuildFilterSQL(IEnumerable<FieldMapElement> filterMaps)
        {
            QueryBuilderParemeter parameter = new QueryBuilderParemeter();
            parameter.FormId = _sourceBusinessInfo.GetForm().Id;
            List<string> filters = new List<string>();
            foreach (var map in filterMaps)
            {
                #region 映射字段值是否为空判断
                Field sourceField = GetSourceField(map);
                // isNeedTs picks a quoted literal (true) or a bare value (false); it stays true
                // for field types not handled below, so text, numbers and other plain values are
                // compared as quoted strings.
                bool isNeedTs = true;
                // A map with no resolvable source field, or whose target value is null, adds no
                // condition.
                if (sourceField == null) continue;
                Field targetField = _targetBusinessInfo.GetField(map.TargetFieldKey);
                object fvalue = GetTargetFieldValue(targetField);
                if (fvalue == null) continue;
                if (targetField is CheckBoxField)
                {
                    // Checkbox values become the text 1 or 0 and are compared as quoted strings.
                    fvalue = (Convert.ToBoolean(fvalue) == true ? "1" : "0");
                }
                else
                {
                    #region 目标字段如果为核算项目
                    if (targetField is AssistantField)
                    {
                        var dy = fvalue as DynamicObject;
                        if (dy == null) continue;
                        // Assistant fields compare by Id as a quoted string.
                        fvalue = Convert.ToString(dy["Id"]);
                        isNeedTs = true;

                        // 判断是否为跨组织共享方式
                        if (BaseDataField.CheckOrgSeprStrategyType(((BaseDataField)targetField).LookUpObject.StrategyType)) // 不是正常的企业级基础资料（即需要检查跨组织共享）
                        {
                            // 获取基础资料的表名与Pk列名
                            string tableName = ((BaseDataField)targetField).LookUpObject.TableName;
                            string pkName = ((BaseDataField)targetField).LookUpObject.PkFieldName;

                            // When CheckOrgSeprStrategyType holds, matching uses the master id
                            // instead of Id, selecting every primary key in the lookup table that
                            // shares it, e.g. key in (select pk from table where fmasterid = '5').
                            string masterid = Convert.ToString(dy["msterId"]);
                            filters.Add(string.Format(" {0} in (select {1} from {2} where fmasterid = '{3}')",
                                ((Element)sourceField).Key, pkName, tableName, EscapeSqlValue(masterid)));
                            // continue skips the generic equality below, including the
                            // main-organization widening.
                            continue; // 此项已经构造SQL完成，移动到下一个Field
                        }
                    }
                    #endregion

                    #region 目标字段如果为基础资料
                    else if (targetField is BaseDataField)
                    {
                        var dy = fvalue as DynamicObject;
                        // A base data value without a non-blank Id adds no condition.
                        if (dy == null || dy["Id"] == null || string.IsNullOrWhiteSpace(dy["Id"].ToString()))
                        {
                            continue;
                        }
                        fvalue = dy["Id"];
                        // Base data Ids compare unquoted unless the lookup's primary key type is
                        // STRING.
                        isNeedTs = false;

                        var targetFieldBaseData = targetField as BaseDataField;
                        if (targetFieldBaseData.LookUpObject != null)
                        {
                            isNeedTs = targetFieldBaseData.LookUpObject.PkFieldType ==
                                       EnumPkFieldType.STRING;
                        }

                        // 判断是否为跨组织共享方式
                        if (BaseDataField.CheckOrgSeprStrategyType(((BaseDataField)targetField).LookUpObject.StrategyType)) // 不是正常的企业级基础资料（即需要检查跨组织共享）
                        {
                            // 获取基础资料的表名与Pk列名
                            string tableName = ((BaseDataField)targetField).LookUpObject.TableName;
                            string pkName = ((BaseDataField)targetField).LookUpObject.PkFieldName;

                            // 获取基础资料的值
                            object masterid = dy["msterId"];

                            // 判断是否为是须以字符串类型比较ID值
                            if (isNeedTs)
                            {
                                // The master id subquery follows the same quoting choice as the
                                // Id: quoted and escaped for string keys, inlined bare otherwise.
                                filters.Add(string.Format(" {0} in (select {1} from {2} where fmasterid = '{3}')",
                                    ((Element)sourceField).Key, pkName, tableName, EscapeSqlValue(masterid)));
                            }
                            else
                            {
                                filters.Add(string.Format(" {0} in (select {1} from {2} where fmasterid = {3})",
                                    ((Element)sourceField).Key, pkName, tableName, masterid));
                            }
                            continue; // 此项已经构造SQL完成，移动到下一个Field
                        }
                    }
                    #endregion

                    #region 目标字段如果为关联辅助属性
                    else if (targetField is RelatedFlexGroupField)
                    {
                        var dynamicValue = fvalue as DynamicObject;
                        // An Id of "0" or a blank Id counts as empty and adds no condition.
                        if (dynamicValue == null || ObjectUtils.Object2String(dynamicValue["Id"]) == "0" ||
                            ObjectUtils.IsNullOrEmptyOrWhiteSpace(dynamicValue["Id"]))
                        {
                            continue;
                        }
                        RelatedFlexGroupField groupField = targetField as RelatedFlexGroupField;
                        // Quoting follows the CLR type of the reference id property; non-string
                        // ids are read as Int64 with 0 as the fallback.
                        isNeedTs = (groupField.RefIDDynamicProperty.PropertyType == typeof(string));
                        if (isNeedTs)
                        {
                            fvalue = ObjectUtils.Object2String(dynamicValue["Id"]);
                        }
                        else
                        {
                            fvalue = ObjectUtils.Object2Int64(dynamicValue["Id"], 0);
                        }
                    }
                    #endregion
                }
                #endregion

                #region 增加条件
                // Values that are null, empty or whitespace after conversion add no condition.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fvalue)) continue;
                string filter = "";
                if (isNeedTs)
                {
                    if (targetField is DateTimeField)
                    {
                        // DateTime values are formatted as yyyy-MM-dd HH:mm:ss with invariant
                        // culture so the locale cannot change the digits or separators; other
                        // values are escaped as text inside the {TS '...'} literal.
                        string tsValue = fvalue is DateTime
                            ? ((DateTime)fvalue).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                            : EscapeSqlValue(fvalue);
                        filter = string.Format(" {0} = ", ((Element)sourceField).Key) + "{TS '" + tsValue + "'}";
                    }
                    else
                    {
                        // Quoted comparison; a value a'b is written as 'a''b'.
                        filter = string.Format(" {0} = '{1}'", ((Element)sourceField).Key, EscapeSqlValue(fvalue));
                    }
                }
                else
                {
                    // Bare values go through string.Format as they are, so a long Id of 100 yields
                    // " key = 100".
                    filter = string.Format(" {0} = {1}", ((Element)sourceField).Key, fvalue);
                }
                //主业务组织：源单组织为0或为空时也能匹配
                if (_targetBusinessInfo.MainOrgField != null && _targetBusinessInfo.MainOrgField.Equals(targetField))
                {
                    // Source rows with organization 0 or null also match the target's main
                    // organization, e.g. " key = 100" becomes "( key = 100 OR key = 0 OR key is
                    // null) ".
                    filter = "(" + filter + string.Format(" OR {0} = 0 OR {0} is null) ", ((Element)sourceField).Key);
                }
                filters.Add(filter);
                #endregion
            }
            if (filters.Count > 0)
            {
                // Every fragment starts with a space, so joining with " AND" gives " a = '1' AND b
                // = 2"; with no fragments FilterClauseWihtKey is left unset.
                parameter.FilterClauseWihtKey = string.Join(" AND", filters);
            }
            return parameter;
        }
        /// <summary>
        /// 取源字段
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        private Field GetSourceField(FieldMapElement map)
        {
            if (string.IsNullOrWhiteSpace(map.SourceFieldKey))
                return null;
            // Keys are compared with ==, an ordinal case-sensitive match; the first field with the
            // key is used, and null means no match.
            Field sourceField = _sourceBusinessInfo.GetFieldList().FirstOrDefault(t => t.Key == map.SourceFieldKey);
            return sourceField;
        }

        /// <summary>
        /// 取目标字段值，分录中的字段只取第一条记录
        /// </summary>
        /// <param name="targetField"></param>
        /// <returns></returns>
        /// <exception cref="Kingdee.BOS.KDException"></exception>
        private object GetTargetFieldValue(Field targetField)
        {
            // A null target field yields null, which BuildFilterSQL treats as no condition.
            if (targetField == null) return null;
            // A field with no entity is a metadata error and throws KDException instead of being
            // skipped.
            if (targetField.Entity == null)
                throw new KDException("FilterOptionCommon.GetTargetFieldValue",
                    string.Format(ResManager.LoadKDString("参数异常：标识为'{0}'的'{1}'字段, {2}为空", "00215132030033421", SubSystemType.BD,
                        new object[0]),
                        targetField.Key ?? string.Empty,
                        targetField.Name == null ? string.Empty : targetField.Name.ToString(),
                        ResManager.LoadKDString("实体", "00215132030033420", SubSystemType.BD, new object[0])));
            // Header fields, excluding sub-header ones, are read straight from the target data
            // object.
            if (targetField.Entity is HeadEntity && !(targetField.Entity is SubHeadEntity))
                return targetField.DynamicProperty.GetValue(_targetData);// 取单头字段值

            // 取分录，且只取第一条值
            var entryDatas = targetField.Entity.DynamicProperty.GetValue(_targetData) as DynamicObjectCollection;
            // Other fields sit in an entry collection, and only its first row is used; a missing
            // or empty collection yields null.
            if (entryDatas == null || entryDatas.Count == 0) return null;
            DynamicObject entryRow = entryDatas[0];
            return targetField.DynamicProperty.GetValue(entryRow);
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(object value)
        {
            // Doubling single quotes keeps the value inside its quoted literal; a null value
            // converts to an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
