/*
 * Carries one built message to the XunTong API through IMessageAdapter, returning the type, model,
 * payload, recipients and timestamp it was built with. It keeps the same dictionary and user list
 * objects it was given, so later changes to them are visible to the API.
 */
using System;
using System.Collections.Generic;
using Kingdee.Xuntong.Api;
using Kingdee.BOS.Msg;
using Kingdee.Xuntong;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    public class SimpleNewsAdapter : IMessageAdapter
    {
        private MessageTypeEnum type;

        private MessageModelEnum model;

        private Dictionary<string, object> contents;

        private List<String> users;

        private DateTime updateTime;

        /// <summary>
        /// Defaults to true, which is what MessageService relies on since it never passes this
        /// argument.
        /// </summary>
        private bool isNeedSendXT;
        public SimpleNewsAdapter(MessageTypeEnum type, MessageModelEnum model, Dictionary<string, object> contents, List<String> users, DateTime updateTime,bool isNeedSendXT = true)
        {
            this.type = type;
            this.model = model;
            this.contents = contents;
            this.users = users;
            this.updateTime = updateTime;
            this.isNeedSendXT = isNeedSendXT;
        }

        /// <summary>
        /// Hides object.GetType, so through a reference typed as this class the call returns the
        /// message type rather than the runtime type.
        /// </summary>
        public MessageTypeEnum GetType()
        {
            return this.type;
        }

        public MessageModelEnum GetModel()
        {
            return this.model;
        }

        public Dictionary<string, object> GetContent()
        {
            return this.contents;
        }

        public List<string> GetUsers()
        {
            return this.users;
        }

        public DateTime GetUpdateTime()
        {
            return this.updateTime;
        }

        public bool IsNeedSendXT()
        {
            return this.isNeedSendXT;
        }

        /// <summary>
        /// Has an empty body, so no temporary files are removed through this adapter.
        /// </summary>
        public void ClearTemporary()
        {
        }
    }
}
