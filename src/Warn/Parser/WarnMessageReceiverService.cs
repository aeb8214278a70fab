/*
 * Resolves warning-message receivers into platform users. Workflow members are split into plain
 * members and variable members. Plain members are resolved straight through IUserRepository.
 * Variable members get their identity from each data row: GetVariablesReceivers writes the row
 * value into the member and then resolves it. IsVariableMember is the one test shared by every
 * splitting method. Resolved lists are de-duplicated by user Id, either inside
 * GetWorkflowMemberReceiverList or across two lists by MergerUserMemgerListAndDistinctId, and
 * CreateWarnMessageVeriableList turns variable members back into message variables so their row
 * values can be gathered first.
 */
using Kingdee.BOS.App.Core.Warn.Formatter;
using Kingdee.BOS.Contracts.Workflow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 消息接收者管理类
    /// </summary>
    public class WarnMessageReceiverService
    {
        /// <summary>
        /// Variable members are kept unresolved in UserVariableMembers for later per-row handling,
        /// while plain members are resolved at once through GetUserListUnLimit and added as users.
        /// </summary>
        public UserMemberReceiverCollection GeUserMemberReceiverCollection(Kingdee.BOS.Context ctx, List<Kingdee.BOS.WorkflowMember.IMember> memberList)
        {
            UserMemberReceiverCollection userMemberReceiverCollection = new UserMemberReceiverCollection();
            List<Kingdee.BOS.WorkflowMember.IMember> normalUserMemberReceivers = new List<Kingdee.BOS.WorkflowMember.IMember>();
            for (int i = 0; i < memberList.Count; i++)
            {
                Kingdee.BOS.WorkflowMember.IMember member = memberList[i];
                if (!IsVariableMember(member))
                {
                    normalUserMemberReceivers.Add(memberList[i]);
                }
                else
                {
                    userMemberReceiverCollection.UserVariableMembers.Add(member);
                }
            }
            IUserRepository userManager = ServiceHelper.GetService<IUserRepository>();
            List<long> uids = new List<long>();
            // The repository result may be null, which is why the Id loop below is guarded.
            var ret = userManager.GetUserListUnLimit(ctx, normalUserMemberReceivers);
            if (ret != null)
            {
                foreach (UserMember userMember in ret)
                {
                    // Each returned user Id must be a decimal integer string; long.Parse throws
                    // FormatException for anything else, which aborts the whole call.
                    long uid = long.Parse(userMember.Id);
                    if (!uids.Contains(uid))
                    {
                        uids.Add(uid);
                    }
                }
            }
            userMemberReceiverCollection.AddUserRange(ret);
            return userMemberReceiverCollection;
        }
        /// <summary>
        /// 获取非变量成员，即普通用户成员
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnMessage"></param>
        /// <returns></returns>
        internal List<UserMember> GetWarnMessageNomalReceivers(Kingdee.BOS.Context ctx, Kingdee.BOS.Core.Warn.Message.WarnMessage warnMessage)
        {
            // setting.Receivers is read without a null check, so it must be present; variable
            // members in either pooled list are later dropped by GetMemberListReceiverIds.
            List<IMember> memberList = new List<IMember>();
            var setting = warnMessage.MessageSetting;
            memberList.AddRange(setting.Receivers.Receivers);
            if (setting.MailAddReceivers != null && setting.MailAddReceivers.Receivers != null)//如果有抄送收件人，也加入新获取收件人的成员列表
            {
                memberList.AddRange(setting.MailAddReceivers.Receivers);
            }
            return GetMemberListReceiverIds(ctx, memberList);
        }
        /// <summary>
        /// Resolves variable members for one data row: a member whose Id has a value in
        /// rowVariables is kept, and the rest are dropped. The member objects are changed in place,
        /// so a call for the next row overwrites the previous row's value.
        /// </summary>
        internal List<UserMember> GetVariablesReceivers(Kingdee.BOS.Context ctx,List<IMember> variableMembers, Dictionary<string, string> rowVariables)
        {
            List<Kingdee.BOS.WorkflowMember.IMember> members = new List<Kingdee.BOS.WorkflowMember.IMember>();
            for (int i = 0; i < variableMembers.Count; i++)
            {
                if (SetVariableMemberValue(variableMembers[i], rowVariables))
                {
                    members.Add(variableMembers[i]);
                }
            }
            List<UserMember> returnValue = GetWorkflowMemberReceiverList(ctx, members);
            return returnValue;
        }

        /// <summary>
        /// Despite the name, this returns resolved users, not Ids: variable members are filtered
        /// out and the rest are resolved with duplicates removed.
        /// </summary>
        internal List<UserMember> GetMemberListReceiverIds(Kingdee.BOS.Context ctx, List<IMember> memberList)
        {
            List<Kingdee.BOS.WorkflowMember.IMember> normalMembers = new List<Kingdee.BOS.WorkflowMember.IMember>();
            for (int i = 0; i < memberList.Count; i++)
            {
                if (!IsVariableMember(memberList[i]))
                {
                    normalMembers.Add(memberList[i]);
                }
            }
            //对非变量的收件人，进行获取--普通获取
            List<UserMember> returnValue = GetWorkflowMemberReceiverList(ctx, normalMembers);
            return returnValue;
        }

        /// <summary>
        /// An empty input returns an empty list without calling the repository, and a null
        /// repository result also gives an empty list. Duplicate Ids keep the first user returned;
        /// for example, users with Ids 5, 7, 5 give 5, 7.
        /// </summary>
        internal List<UserMember> GetWorkflowMemberReceiverList(Kingdee.BOS.Context ctx, List<IMember> memberList)
        {
            List<UserMember> returnValue = new List<UserMember>();
            if (memberList.Count > 0)
            {
                IUserRepository userManager = ServiceHelper.GetService<IUserRepository>();
                List<UserMember> users = userManager.GetUserList(ctx, memberList);
                if (users == null) { return returnValue; }
                foreach (UserMember u in users)
                {
                    if (returnValue.Count(x => x.Id == u.Id) == 0)
                    {
                        returnValue.Add(u);
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// 设置变量类型的成员的变量值
        /// </summary>
        /// <param name="member"></param>
        /// <param name="variables"></param>
        /// <returns></returns>
        private bool SetVariableMemberValue(Kingdee.BOS.WorkflowMember.IMember member, Dictionary<string, string> variables)
        {
            // The "_Code" key is checked first. GetVariableValuesFromRowData stores it for
            // base-data fields from the field's _Id property, so such members receive that value
            // rather than the display text. For example, a member with Id F1 uses "{F1}_Code" even
            // when "{F1}" also exists.
            if (variables.ContainsKey("{" + member.Id + "}_Code"))//如果是变量成员，需要在收件人信息中包含变量key信息
            {
                WarnParserHelper.SetPropertyField(member, "IdWarpper", variables["{" + member.Id + "}_Code"]);
                return true;
            }
            else if (variables.ContainsKey("{" + member.Id + "}"))
            {
                WarnParserHelper.SetPropertyField(member, "IdWarpper", variables["{" + member.Id + "}"]);
                return true;
            }
            // No key for this member means the row gives no recipient, and GetVariablesReceivers
            // drops the member.
            return false;
        }
        /// <summary>
        /// A null list or a list of only plain members gives false; the loop stops at the first
        /// variable member.
        /// </summary>
        internal static bool IsExistsVariablesReceiver(List<IMember> memberList)
        {
            if (memberList != null)
            {
                for (int i = 0; i < memberList.Count; i++)
                {
                    if (IsVariableMember(memberList[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 是否是变量成员
        /// </summary>
        public static bool IsVariableMember(Kingdee.BOS.WorkflowMember.IMember memeber)
        {
            // Matching on the runtime type's full name, ignoring case, lets the check work without
            // a compile-time reference to these member types; a null member throws
            // NullReferenceException here.
            Type type = memeber.GetType();
            string memeberType = type.FullName;
            if ("Kingdee.BOS.Workflow.Models.Members.VariableMember".Equals(memeberType, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if ("Kingdee.BOS.Workflow.Models.Members.ReportLineMemeber".Equals(memeberType, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if ("Kingdee.BOS.Workflow.Models.Members.VariableMemberForPhoneMSG".Equals(memeberType, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if ("Kingdee.BOS.Workflow.Models.Members.VariableMemberForMailMSG".Equals(memeberType, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if ("Kingdee.BOS.Workflow.Models.Members.DepartmentMemeber".Equals(memeberType, StringComparison.OrdinalIgnoreCase))
            {
                // Department members count as variable only when their DepartmentMemeberType
                // property, read by reflection, renders as "Variable"; a missing or null property
                // leaves them plain.
                System.Reflection.PropertyInfo pi = type.GetProperty("DepartmentMemeberType");
                if (pi != null && pi.CanRead)
                {
                    object value = pi.GetValue(memeber, null);
                    if (value != null)
                    {
                        string strValue = value.ToString();
                        if ("Variable".Equals(strValue, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        public List<WarnMessageVeriable> CreateWarnMessageVeriableList(List<IMember> memberList, bool isReportSource)
        {
            List<WarnMessageVeriable> returnValue = new List<WarnMessageVeriable>();
            foreach (IMember item in memberList)
            {
                if (IsVariableMember(item))
                {
                    // Wrapping the Id as "{Id}" lets the helper parse it like a message
                    // placeholder; plain members contribute nothing, and duplicate variables are
                    // not removed.
                    List<WarnMessageVeriable> veriables = WarnMessageVeriableHelper.GetVeriablesListFromString("{" + item.Id + "}", isReportSource);
                    returnValue.AddRange(veriables);
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Users from userMembers1 take precedence: for Id lists [1, 2] and [2, 3] the result holds
        /// user 1, the first list's user 2, and user 3. A null Id throws ArgumentNullException from
        /// the dictionary.
        /// </summary>
        public static List<UserMember> MergerUserMemgerListAndDistinctId(List<UserMember> userMembers1, List<UserMember> userMembers2)
        {
            //当发现了同ID用户时不报错，忽略重复的用户。
            Dictionary<string, UserMember> dicts = new Dictionary<string, UserMember>();
            foreach (UserMember u in userMembers1)
            {
                if (!dicts.ContainsKey(u.Id))
                {
                    dicts.Add(u.Id, u);
                }
            }
            foreach (UserMember u in userMembers2)
            {
                if (!dicts.ContainsKey(u.Id))
                {
                    dicts.Add(u.Id, u);
                }
            }
            return dicts.Values.ToList();
        }
    }
}
