/*
 * Holds one group produced by warn message grouping: the grouping fields and their values, the
 * messages in the group and an optional summary result. The constructor starts each collection
 * empty, so a result built without grouping still has non-null group collections. The getters
 * flatten summary fields first and group values second into a value list, a string dictionary or a
 * JSON string.
 */
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.JSON;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn.Summary
{
    /// <summary>
    /// 预警消息汇总出来的分组及统计结果
    /// </summary>
    public class GroupSummaryResult
    {

        public GroupSummaryResult()
        {
            this.WarMessageItems = new List<WarnMessageItem>();
            this.GroupFields = new List<WarnVariableField>();
            this.GroupFieldValues = new Dictionary<WarnVariableField, string>();
        }
        /// <summary>
        /// 被分组的变量值（分组标识）
        /// </summary>
        public List<WarnVariableField> GroupFields{get;set;}

        /// <summary>
        /// Text value of each grouping field for this group, keyed by the field object.
        /// </summary>
        public Dictionary<WarnVariableField, string> GroupFieldValues { get; set; }

        public SummaryResult SummaryResult { get; set; }

        /// <summary>
        /// 参与统计的预警消息列表
        /// </summary>
        public List<WarnMessageItem> WarMessageItems { get; set; }


        /// <summary>
        /// 获取分组统计字段值
        /// </summary>
        /// <returns></returns>
        public List<WarnVariableFieldValue> GetGroupSummaryFieldValues()
        {
            List<WarnVariableFieldValue> fieldValues = new List<WarnVariableFieldValue>();

            // SummaryResult stays null when no summary arithmetic was applied, so summary values
            // are optional here.
            if (this.SummaryResult != null)
            {
                foreach (var field in this.SummaryResult)
                {
                    fieldValues.Add(new WarnVariableFieldValue(field.WarnVariableField,field.Value));
                }
            }
            // Group values follow summary values, so in the returned list the summary fields
            // always come first.
            foreach (var field in this.GroupFieldValues)
            {
                fieldValues.Add(new WarnVariableFieldValue(field.Key, field.Value));
            }
            return fieldValues;

        }

        /// <summary>
        /// 获取分组统计字段键值
        /// </summary>
        /// <returns></returns>
        public Dictionary<string,string> GetGroupSummaryFieldKeyValues()
        {
            // Uses Add, so a field name that appears twice, within the summary or in both summary
            // and group values, throws ArgumentException.
            Dictionary<string, string> fieldKeyValues = new Dictionary<string,string>();

            if (this.SummaryResult != null)
            {
                foreach (var field in this.SummaryResult)
                {
                    fieldKeyValues.Add(field.WarnVariableField.Field,field.ValueString);
                }
            }

            foreach (var field in this.GroupFieldValues)
            {
                fieldKeyValues.Add(field.Key.Field, field.Value);
            }
            return fieldKeyValues;
        }


        /// <summary>
        /// 获取分组统计字段值的Json字符串
        /// </summary>
        /// <returns></returns>
        public string GetGroupSummaryFieldValueJsonString()
        {
            Dictionary<string, string> fieldValues = GetGroupSummaryFieldKeyValues();
            // Serialises the dictionary from GetGroupSummaryFieldKeyValues, e.g. a count field N
            // of 3 and a group field Org of "A" become a JSON object with N "3" and Org "A".
            return KDObjectConverter.SerializeObject(fieldValues);
            
        }




    }
}
