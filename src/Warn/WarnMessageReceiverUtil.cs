/*
 * Collects the phone numbers or email addresses an alert message should go to. Members of type
 * "PhoneVariable" or "EmailVariable" name a field, whose value is read from every row of the alert
 * object data. Members of type "PhoneConst" or "EmailConst" carry the address itself in their Id.
 * Both kinds feed one list, which is de-duplicated before it is returned; a null or empty member
 * list returns an empty list.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 消息接收人工具类
    /// </summary>
    public class WarnMessageReceiverUtil
    {
        /// <summary>
        /// 获取指定格式的消息接收者电话号码数组
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="warnMessageMembers">人员成员列表</param>
        /// <param name="warnObjectDataCollection">警告对象集合</param>
        /// <returns>手机号数组</returns>
        public static List<string> GetReceiverPhoneNums(Context ctx, List<IMember> warnMessageMembers, WarnObjectDataCollection warnObjectDataCollection)
        {
            List<string> result = new List<string>();
            if (warnMessageMembers == null || warnMessageMembers.Count == 0)
            {
                return result;
            }
            foreach (var member in warnMessageMembers)
            {
                // The variable lookup runs for every member but does nothing unless the member's
                // type is "PhoneVariable", matched ignoring case.
                GetVariablePhoneNums(member, warnObjectDataCollection, result);
                //参数传入的人员
                if (member.ParticipantTypeId != null && StringUtils.EqualsIgnoreCase(member.ParticipantTypeId, "PhoneConst"))
                {
                    result.Add(member.Id);
                }
            }
            // A number found in several rows or given by several members appears once.
            result = result.Distinct().ToList();
            return result;
        }

        /// <summary>
        /// 获取行数据中指定监控警告对象的手机号
        /// </summary>
        /// <param name="member">人员成员对象</param>
        /// <param name="warnObjectDataCollection">警告对象数据集合</param>
        /// <param name="phoneNums">电话号码列表</param>
        private static void GetVariablePhoneNums(IMember member, WarnObjectDataCollection warnObjectDataCollection, List<string> phoneNums)
        {
            //如果是对象变量
            if (member.ParticipantTypeId != null && StringUtils.EqualsIgnoreCase(member.ParticipantTypeId, "PhoneVariable"))
            {
                //取得变量的key
                string key = member.Id;
                //判断，如果变量key包含“.”即为监控方案中变量的全字段
                if (key.Contains("."))
                {
                    //截取字段key值
                    string[] subKeys = key.Split('.');
                    // A full key such as "A.B" is reduced to the field key "B"; only the second
                    // segment is kept, so "A.B.C" also gives "B".
                    string warnObjectId = subKeys[0];
                    key = subKeys[1];
                }
                //遍历有关的所有行数据
                foreach (WarnRowData row in warnObjectDataCollection.Rows)
                {
                    //取得监控变量对应的值
                    object value = string.Empty;
                    // Every row of the collection is checked. A row without the field adds
                    // nothing, and each match is added in its string form, so one variable can
                    // give several numbers.
                    if (row.TryGetValue(key, out value))
                    { //如果数据行中数据包含监控方案变量对应的值
                        phoneNums.Add(ObjectUtils.GetString(value));
                    }
                }
            }
        }


        /// <summary>
        /// 获取指定格式的消息接收者邮箱地址列表
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="warnMessageMembers">人员成员列表</param>
        /// <param name="warnObjectDataCollection">警示对象数据集</param>
        /// <returns>邮箱地址列表</returns>
        public static List<string> GetReceiverEmails(Context ctx, List<IMember> warnMessageMembers, WarnObjectDataCollection warnObjectDataCollection)
        {
            List<string> result = new List<string>();
            if (warnMessageMembers == null || warnMessageMembers.Count == 0)
            {
                return result;
            }
            foreach (var member in warnMessageMembers)
            {
                // As on the phone path, variable emails are gathered from the rows first, then a
                // constant member's Id is added as an address.
                GetVariableEmails(member, warnObjectDataCollection, result);
                //参数传入的人员
                if (member.ParticipantTypeId != null && StringUtils.EqualsIgnoreCase(member.ParticipantTypeId, "EmailConst"))
                {
                    result.Add(member.Id);
                }
            }
            // Duplicates across rows and members are removed.
            result =result.Distinct().ToList();
            return result;
        }

        /// <summary>
        /// 获取行数据中指定监控警告对象的Email
        /// </summary>
        /// <param name="member">人员成员对象</param>
        /// <param name="warnObjectDataCollection">警告对象数据集合</param>
        /// <param name="emails">邮箱地址列表</param>
        private static void GetVariableEmails(IMember member, WarnObjectDataCollection warnObjectDataCollection, List<string> emails)
        {
            //如果是对象变量
            if (member.ParticipantTypeId != null && StringUtils.EqualsIgnoreCase(member.ParticipantTypeId, "EmailVariable"))
            {
                //取得变量的key
                string key = member.Id;
                //判断，如果变量key包含“.”即为监控方案中变量的全字段
                if (key.Contains("."))
                {
                    //截取字段key值
                    string[] subKeys = key.Split('.');
                    // Keeps the second dot-separated segment as the row field key, as in the phone
                    // lookup.
                    string warnObjectId = subKeys[0];
                    key = subKeys[1];
                }
                //遍历有关的所有行数据
                foreach (WarnRowData row in warnObjectDataCollection.Rows)
                {
                    //取得监控变量对应的值
                    object value = string.Empty;
                    // Each row that holds the field gives one email string; rows without it are
                    // skipped.
                    if (row.TryGetValue(key, out value))
                    { //如果数据行中数据包含监控方案变量对应的值
                        emails.Add(ObjectUtils.GetString(value));
                    }
                }
            }
        }
    }
}
