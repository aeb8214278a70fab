/*
 * Collects the users who will receive a warning, in two kinds: users added directly and users
 * resolved from variables. AllUserIds spans both kinds and stops an id from being stored twice.
 * Whichever kind adds an id first keeps it, and a later add of that id in either kind is ignored.
 */
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public class UserMemberReceiverCollection
    {

        public UserMemberReceiverCollection()
        {
          
            this.UserIds = new List<long>();
            this.UserVariableMembers = new List<IMember>();
            this.UserMembers = new List<UserMember>();

            this.UserVariableUserIds = new List<long>();
            this.VariableUserMembers = new List<UserMember>();

            this.AllUserIds = new List<long>();
        }

        protected List<long> UserIds { get; private set; }

        protected List<long> AllUserIds { get; private set; }
        protected List<long> UserVariableUserIds { get; private set; }


        public List<IMember> UserVariableMembers { get; private set; }

        public List<UserMember> UserMembers { get; private set; }

        /// <summary>
        /// Builds a new list on each read, with directly added users first and variable users after
        /// them.
        /// </summary>
        public List<UserMember> AllUserMembers
        {
            get
            {
                var members = new List<UserMember>();
                members.AddRange(this.UserMembers);
                members.AddRange(this.VariableUserMembers);
                return members;
            }
        }

        public List<UserMember> VariableUserMembers { get; private set; }


        /// <summary>
        /// Member ids are parsed as 64-bit integers; Int64.Parse throws on a non-numeric id before
        /// anything is stored.
        /// </summary>
        public void AddUser(UserMember userMember)
        {
            var userId = Int64.Parse(userMember.Id);
            if (this.AllUserIds.Contains(userId))
                return;
            this.UserIds.Add(userId);
            this.UserMembers.Add(userMember);
            this.AllUserIds.Add(userId);
        }

        public void AddUserRange(IEnumerable<UserMember> userMembers)
        {
            foreach (var item in userMembers)
            {
                this.AddUser(item);
            }
        }

        public void AddVariableUser(UserMember userMember)
        {
            var userId = Int64.Parse(userMember.Id);
            if (this.AllUserIds.Contains(userId))
                return;
            this.UserVariableUserIds.Add(userId);
            this.VariableUserMembers.Add(userMember);
            this.AllUserIds.Add(userId);
        }


        public void AddVariableUserRange(IEnumerable<UserMember> userMembers)
        {
            foreach (var item in userMembers)
            {
                this.AddVariableUser(item);
            }
        }

        public bool ContiansUserId(long userId)
        {
            return this.AllUserIds.Contains(userId);
        }


        /// <summary>
        /// Checks only directly added users; an id held only as a variable user gives false here
        /// but true from ContiansUserId.
        /// </summary>
        public bool ContiansNomalUserId(long userId)
        {
            return this.UserIds.Contains(userId);
        }


        /// <summary>
        /// Returns the live list, not a copy, so changes to it reach this collection.
        /// </summary>
        public List<UserMember> GetUserMembers()
        {
            return this.UserMembers;
        }

        public List<long> GetAllUserId()
        {
            return this.AllUserIds;
        }
    }
}
