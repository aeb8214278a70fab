/*
 * Splits warning message items into groups, keyed by a string made of field-id and value pairs.
 * Group picks the mode: per-field, where each item joins one group for every group field, or
 * joint, where each item joins the one group for its full value combination. TryGroupByFields
 * finds or creates the group for an item's key. Field values are read through
 * VariableReaderHelper, with VariableValueReader when it is set. When primary-key grouping is
 * asked for, the key name comes from the first item's row type, or else from
 * MessageItemBusinessInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.App.Core.Warn.Arithmetic
{
    /// <summary>
    /// 分组运算器，需要分组函数时使用，通用分组算法按字段进行分组
    /// </summary>
    public class GroupingArithmetic
    {
        /// <summary>
        /// 包含字段值的读取器
        /// </summary>
        public IVariableValueReader VariableValueReader { get; set; }
        /// <summary>
        /// 分组字段
        /// </summary>
        public List<WarnVariableField> GroupFields { get; private set; }
        /// <summary>
        /// 单据体业务类型信息
        /// </summary>
        public BusinessInfo MessageItemBusinessInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 获取单据头主键字段
        /// </summary>
        public string PrimaryKey
        {
            // Gives the entry primary key field name of the root table's entity. It is null when
            // the business info, its root table or that table's entity is missing.
            get
            {
                if (MessageItemBusinessInfo == null)
                {
                    return null;
                }
                if (MessageItemBusinessInfo.RootTable != null && MessageItemBusinessInfo.RootTable.Entity != null)
                {
                    return MessageItemBusinessInfo.RootTable.Entity.EntryPkFieldName;
                }
                return null;
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="groupFields">分组字段集合</param>
        public GroupingArithmetic(List<WarnVariableField> groupFields)
        {
            // A null or empty list is rejected with ArgumentException, so GroupFields always holds
            // at least one field.
            if ((groupFields == null) || (groupFields.Count < 1))
            {
                throw new ArgumentException("groupItems is null or count is zeor.");
            }
            GroupFields = groupFields;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="groupFields">分组字段集合</param>
        public GroupingArithmetic(List<string> groupFields)
        {
            if ((groupFields == null) || (groupFields.Count < 1))
            {
                throw new ArgumentException("groupItems is null or count is zeor.");
            }
            // Each field name string is wrapped in its own new WarnVariableField.
            GroupFields = groupFields.Select(c => new WarnVariableField(c)).ToList();
        }

        /// <summary>
        /// 开始进行分组
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<WarnMsgItemGroupInfo> Group(List<WarnMessageItem> warMessageItems, bool isJointGroup = false, bool isGroupPk = false)
        {
            // The key name is taken only from the first item's row. An empty list gives
            // FirstOrDefault null, and GetPrimaryKey then returns null, so the code falls back to
            // the PrimaryKey property.
            string primaryKey = null;
            if (isGroupPk)
            {
                primaryKey = GetPrimaryKey(warMessageItems.FirstOrDefault());
                if (primaryKey == null)
                {
                    primaryKey = PrimaryKey;
                }
            }
            // 分组后的结果。
            Dictionary<string, WarnMsgItemGroupInfo> allGroups = new Dictionary<string, WarnMsgItemGroupInfo>();
            // In per-field mode, with group fields A and B, each item is added to one group keyed
            // by A and to another keyed by B. An item can therefore appear in two or more of the
            // returned groups.
            if (!isJointGroup)
            {   // 单字段分组，生成分组集合
                foreach (var warnMsgItem in warMessageItems)
                {
                    foreach (var item in this.GroupFields)
                    {
                        TryGroupByFields(allGroups, warnMsgItem, new List<WarnVariableField>() { item }, primaryKey);
                    }
                }
            }
            else
            {   // 多字段分组，生成分组集合
                foreach (var warnMsgItem in warMessageItems)
                {
                    TryGroupByFields(allGroups, warnMsgItem, this.GroupFields, primaryKey);
                }
            }
            // Only the group objects are returned; each group carries its own key.
            return allGroups.Values.ToList<WarnMsgItemGroupInfo>();
        }

        /// <summary>
        /// Looks up the item's key in the shared dictionary and appends the item to that group. If
        /// the key is new, it first creates the group with the key and the field names.
        /// </summary>
        private void TryGroupByFields(Dictionary<string, WarnMsgItemGroupInfo> keyGroups, WarnMessageItem warnMsgItem, List<WarnVariableField> groupFileds, string primaryKey)
        {
            // 获得分组字段的值
            string groupKey = GetGroupKeyString(warnMsgItem, groupFileds, primaryKey);

            WarnMsgItemGroupInfo warnMsgGroup = null;

            if (keyGroups.ContainsKey(groupKey))
            {
                warnMsgGroup = keyGroups[groupKey];
            }
            else
            {
                //不需要引用矩阵，因为KeyGroups是通过WarnMsgItem生成。
                warnMsgGroup = new WarnMsgItemGroupInfo(groupKey, groupFileds.Select(c => c.Field).ToList());
                // The group's field values are taken from the item that first creates the group.
                // Later items join only when their key string is equal.
                warnMsgGroup.GroupFieldValues = GetGroupFieldValues(warnMsgItem, groupFileds);
                keyGroups[groupKey] = warnMsgGroup;
            }
            warnMsgGroup.WarnMsgItems.Add(warnMsgItem);
        }

        /// <summary>
        /// 格式化字段名、字段值为:字段名_值
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetGroupKeyValueString(string fileId, string value)
        {
            // Example: field "FDept" with value "D01" gives "FDept_D01".
            return string.Format("{0}_{1}", fileId, value);
        }

        /// <summary>
        /// 获得WarnMessageItem指定字段组合的字段ID_值的组合字符串
        /// </summary>
        /// <param name="warnMsgItem"></param>
        /// <param name="groupFileIds"></param>
        /// <returns></returns>
        private string GetGroupKeyString(WarnMessageItem warnMsgItem, List<WarnVariableField> groupFieldIds, string primaryKey = null)
        {
            // Example: primary key "FID" with value 1001 and group field FDept with value "D01"
            // gives the key "FID_1001_FDept_D01". Because the primary key value is part of the
            // key, rows with equal field values but different key values fall into separate
            // groups.
            List<string> kvs = new List<string>();
            // The key part is added only when a key name is given, the row has that field, and its
            // value is not null. Otherwise the key is built from the group fields alone.
            if (primaryKey != null && warnMsgItem.WarnRowData.IsExistsField(primaryKey))
            {
                object fieldValue = warnMsgItem.WarnRowData[primaryKey];
                if (fieldValue != null)
                {
                    kvs.Add(GetGroupKeyValueString(primaryKey, fieldValue.ToString()));
                }
            }
            foreach (var groupFieldId in groupFieldIds)
            {
                string fieldValue = GetFieldValueString(groupFieldId, warnMsgItem);
                kvs.Add(GetGroupKeyValueString(groupFieldId.Field, fieldValue));
            }
            return string.Join("_", kvs);
        }

        /// <summary>
        /// 获取分组（表达）式的字符串值
        /// </summary>
        /// <param name="groupFieldIds"></param>
        /// <param name="warnMsgItem"></param>
        /// <returns></returns>
        private Dictionary<WarnVariableField, string> GetGroupFieldValues(WarnMessageItem warnMsgItem, List<WarnVariableField> groupFieldIds)
        {
            Dictionary<WarnVariableField, string> dic = new Dictionary<WarnVariableField, string>();
            foreach (var groupFieldId in groupFieldIds)
            {
                var fieldValue = GetFieldValueString(groupFieldId, warnMsgItem);
                // If a field is already present, by the dictionary's equality, it is not added
                // again, and its first value is kept.
                if (!dic.ContainsKey(groupFieldId))
                {
                    dic.Add(groupFieldId, fieldValue);
                }
            }
            return dic;
        }

        /// <summary>
        /// 获取分组对象的字符串值
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="warnMsgItem"></param>
        /// <returns></returns>
        private string GetFieldValueString(WarnVariableField field, WarnMessageItem warnMsgItem)
        {
            // When no reader is set, the helper overload that takes only the field and the row is
            // used.
            if (VariableValueReader != null)
            {
                return VariableReaderHelper.GetValueString(VariableValueReader, field, warnMsgItem.WarnRowData);
            }
            else
            {
                return VariableReaderHelper.GetValueString(field, warnMsgItem.WarnRowData);
            }
        }

        private string GetPrimaryKey(WarnMessageItem warnMessageItem)
        {
            if (warnMessageItem == null)
            {
                return null;
            }
            // Only WarnRowDynamicObject rows can supply a key name, taken from the PrimaryKey of
            // their DynamicObjectType. Every other row type, and a type with no primary key, gives
            // null.
            if (warnMessageItem.WarnRowData is WarnRowDynamicObject)
            {
                var dyobjType = (warnMessageItem.WarnRowData as WarnRowDynamicObject).DataRow.DynamicObjectType;
                if (dyobjType.PrimaryKey != null)
                {
                    return dyobjType.PrimaryKey.Name;
                }
                return null;

            }
            return null;
        }
    }
}
