/*
 * Splits warn message items into groups by the values of chosen fields. The constructor reduces
 * each field expression to the upper-cased text after its first dot, with closing braces removed.
 * Group then builds keys from those names: in per-field mode each field/value pair forms its own
 * group, so one item can land in several groups. In joint mode, one group is formed per
 * combination of all field values. The static helpers build one processor and apply it to every
 * user's messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 告警消息分组处理对象
    /// </summary>
    public class MessageGroupingPorcessor
    {
     
        /// <summary>
        /// The normalized names serve as the column keys read from each data row and as the key
        /// prefixes in per-field mode.
        /// </summary>
        private List<string> _groupFields;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="groupFields"></param>
        public MessageGroupingPorcessor(List<string> groupFields)
        {
            // A null or empty field list throws ArgumentException, so every processor has at least
            // one field.
            if (groupFields == null || groupFields.Count < 1)
            {
                throw new ArgumentException("groupItems is null or count is zeor.");
            }
            _groupFields = this.GetGroupFields(groupFields);
           
        }

        private List<string> GetGroupFields(List<string> liGroup)
        {
            List<string> filedGforups = new List<string>();
            foreach (string str in liGroup)
            {
                // The expression {t0.fbillno} splits into {t0 and fbillno}, then becomes FBILLNO.
                // An expression without a dot throws IndexOutOfRangeException, and with several
                // dots only the second segment is kept.
                filedGforups.Add((str.Split('.'))[1].Replace("}", "").ToUpperInvariant());
            }
            return filedGforups;
        }

        /// <summary>
        /// 按groupFields分组
        /// </summary>
        /// <param name="warMessageItems"></param>
        /// <returns></returns>
        public List<WarnMsgItemGroupInfo> Group(List<WarnMessageItem> warMessageItems,bool isJointGroup=false)
        {
            List<string> groupItems = _groupFields;
         

            Dictionary<string, WarnMsgItemGroupInfo> dicGroups = new Dictionary<string, WarnMsgItemGroupInfo>();

            // Per-field mode with fields A and B: an item where A=1 and B=2 goes into groups A_1
            // and B_2, and a later item with A=1 joins A_1. Every group gets the full field list.
            if (!isJointGroup)
            {
                foreach(WarnMessageItem msgItem in warMessageItems) 
                {
                    foreach (string groupItem in groupItems)
                    {
                        string groupKey = this.GetGroupKeyValueString(msgItem, groupItem);
                        WarnMsgItemGroupInfo warnMsgItemGroup = null;
                        if (dicGroups.ContainsKey(groupKey))
                        {
                            warnMsgItemGroup = dicGroups[groupKey];
                        }
                        else
                        {
                            warnMsgItemGroup = new WarnMsgItemGroupInfo(groupKey, groupItems);
                            dicGroups[groupKey] = warnMsgItemGroup;
                        }
                        warnMsgItemGroup.WarnMsgItems.Add(msgItem);
                    }    
                }
            }
            else
            {
                foreach (WarnMessageItem msgItem in warMessageItems)
                {
                    // Joint mode with fields A and B: items where A=1 and B=2 share the key 1_2.
                    string groupKey = this.GetGroupKeyString(msgItem, groupItems);
                    WarnMsgItemGroupInfo warnMsgItemGroup = null;
                    if (dicGroups.ContainsKey(groupKey))
                    {
                        warnMsgItemGroup = dicGroups[groupKey];
                    }
                    else
                    {
                        warnMsgItemGroup = new WarnMsgItemGroupInfo(groupKey, groupItems);
                        dicGroups[groupKey] = warnMsgItemGroup;
                    }
                    warnMsgItemGroup.WarnMsgItems.Add(msgItem);
                }

            }
         
            return dicGroups.Values.ToList();

        }

        private string GetGroupKeyValueString(WarnMessageItem warnMsgItem, string fileId)
        {
            // The field name is a prefix so that equal values in different fields form separate
            // groups.
            return string.Format("{0}_{1}", fileId, GetFieldData(warnMsgItem, fileId));
        }


        private string GetGroupKeyString(WarnMessageItem warnMsgItem, List<string> groupFieldIds)
        {
            return string.Join("_", groupFieldIds.Select(c => GetFieldData(warnMsgItem, c)));
        }

        private string GetFieldData(WarnMessageItem warnMsgItem, string fileId)
        {
            object value= null;
            // Report rows take precedence; the plain DataRow is read only when there is no report
            // row.
            if (warnMsgItem.ReportDataRow != null)
            {
                value = warnMsgItem.ReportDataRow[fileId].ToString();
            }
            else 
            {
                value = warnMsgItem.DataRow[fileId].ToString();
            }

            if (value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        /// <summary>
        /// 按用户分组告警消息
        /// </summary>
        /// <param name="userWarnMessages">每个用户的告警消息实体</param>
        /// <param name="groupFields">分组字段列表</param>
        /// <returns></returns>
        public static Dictionary<long, List<List<WarnMessageItem>>> GroupUserWarnMessage(Dictionary<long, List<WarnMessageItem>> userWarnMessages, List<String> groupFields)
        {
            Dictionary<long, List<List<WarnMessageItem>>> userGroupWarnMsgItems = new Dictionary<long, List<List<WarnMessageItem>>>();
            // One processor is shared by all users, and its constructor rejects a null or empty
            // field list before any user is processed.
            MessageGroupingPorcessor messageGroupingPorcessor = new MessageGroupingPorcessor(groupFields);
            foreach (KeyValuePair<long, List<WarnMessageItem>> pair in userWarnMessages)
            {
                // Uses per-field mode. Only the item lists are kept, and the group keys are
                // dropped.
                List<WarnMsgItemGroupInfo> tempWarnMsgItemGroups = messageGroupingPorcessor.Group(pair.Value);
                userGroupWarnMsgItems.Add(pair.Key, tempWarnMsgItemGroups.Select(c => c.WarnMsgItems).ToList());
            }
            return userGroupWarnMsgItems;

        }

        /// <summary>
        /// 按用户分组告警消息
        /// </summary>
        /// <param name="userWarnMessages"></param>
        /// <param name="groupFields"></param>
        /// <returns></returns>
        public static List<UserWarnMessage> GroupUserWarnMessage(List<UserWarnMessage> userWarnMessages, List<String> groupFields)
        {
            MessageGroupingPorcessor messageGroupingPorcessor = new MessageGroupingPorcessor(groupFields);
            foreach (var item in userWarnMessages)
            {
                // The user's groups are replaced, not appended to, so a repeat call leaves only
                // the newest grouping. The same list instance is returned, changed in place.
                item.WarnMessageGroups = new List<WarnMsgItemGroupInfo>();
                List<WarnMsgItemGroupInfo> tempWarnMsgItemGroups = messageGroupingPorcessor.Group(item.GetMessageItems(),false);
                item.WarnMessageGroups.AddRange(tempWarnMsgItemGroups);
            }
            return userWarnMessages;

        }

        /// <summary>
        /// 按用户分组告警消息
        /// </summary>
        /// <param name="userWarnMessages"></param>
        /// <param name="groupFields"></param>
        /// <returns></returns>
        public static UserWarnMessageCollection GroupUserWarnMessageCollection(UserWarnMessageCollection userWarnMessages, List<String> groupFields,bool isJointGroup=true)
        {
            MessageGroupingPorcessor messageGroupingPorcessor = new MessageGroupingPorcessor(groupFields);
            foreach (var item in userWarnMessages)
            {
                // The existing groups are replaced on every call. The collection passed in is
                // changed in place and returned as is.
                item.Value.WarnMessageGroups = new List<WarnMsgItemGroupInfo>();
                List<WarnMsgItemGroupInfo> tempWarnMsgItemGroups = messageGroupingPorcessor.Group(item.Value.GetMessageItems(), isJointGroup);
                item.Value.WarnMessageGroups.AddRange(tempWarnMsgItemGroups);
            }
            return userWarnMessages;

        }
    }
}
