// Stand-in for the platform's Kingdee.BOS.Core.Msg.Message: a message of the platform's message list, a data object whose values are its properties.
using System;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Msg
{
    public class Message : DynamicObject
    {
        private static DynamicObjectType messageType;

        public Message(DynamicObjectType dt)
            : base(dt)
        {
        }

        // The type of message objects: the properties below, by name.
        public static DynamicObjectType MessageDynamicObjectType
        {
            get
            {
                if (messageType == null)
                {
                    // Stored in T_WF_MESSAGE by its message id; long content goes to T_WF_MESSAGECLOB, not here.
                    var dt = new DynamicObjectType("Message", null, typeof(Message), DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "T_WF_MESSAGE" });
                    dt.RegisterSimpleProperty("Title", typeof(string));
                    dt.RegisterSimpleProperty("Content", typeof(string));
                    dt.RegisterSimpleProperty("SenderId", typeof(long), 0L);
                    dt.RegisterSimpleProperty("ReceiverId", typeof(long), 0L);
                    dt.RegisterSimpleProperty("ObjectTypeId", typeof(string));
                    dt.RegisterSimpleProperty("MessageId", typeof(string), null, false, new SimplePropertyAttribute(true));
                    dt.RegisterSimpleProperty("ContentClob", typeof(string), null, false, new DbIgnoreAttribute());
                    dt.RegisterSimpleProperty("SendMsgId", typeof(string));
                    dt.RegisterSimpleProperty("ReceiversDisp", typeof(string));
                    dt.RegisterSimpleProperty("MsgType", typeof(int), 0);
                    dt.RegisterSimpleProperty("KeyValue", typeof(string));
                    dt.RegisterSimpleProperty("FFileUpdate", typeof(string));
                    dt.RegisterSimpleProperty("CreateTime", typeof(DateTime), DateTime.MinValue);
                    messageType = dt;
                }
                return messageType;
            }
        }

        public string Title
        {
            get { return this["Title"] as string; }
            set { this["Title"] = value; }
        }

        public string Content
        {
            get { return this["Content"] as string; }
            set { this["Content"] = value; }
        }

        public long SenderId
        {
            get { return (long)this["SenderId"]; }
            set { this["SenderId"] = value; }
        }

        public long ReceiverId
        {
            get { return (long)this["ReceiverId"]; }
            set { this["ReceiverId"] = value; }
        }

        public string ObjectTypeId
        {
            get { return this["ObjectTypeId"] as string; }
            set { this["ObjectTypeId"] = value; }
        }

        public string MessageId
        {
            get { return this["MessageId"] as string; }
            set { this["MessageId"] = value; }
        }

        public string ContentClob
        {
            get { return this["ContentClob"] as string; }
            set { this["ContentClob"] = value; }
        }

        public string SendMsgId
        {
            get { return this["SendMsgId"] as string; }
            set { this["SendMsgId"] = value; }
        }

        public string ReceiversDisp
        {
            get { return this["ReceiversDisp"] as string; }
            set { this["ReceiversDisp"] = value; }
        }

        public int MsgType
        {
            get { return (int)this["MsgType"]; }
            set { this["MsgType"] = value; }
        }

        public string KeyValue
        {
            get { return this["KeyValue"] as string; }
            set { this["KeyValue"] = value; }
        }

        public string FFileUpdate
        {
            get { return this["FFileUpdate"] as string; }
            set { this["FFileUpdate"] = value; }
        }

        public DateTime CreateTime
        {
            get { return (DateTime)this["CreateTime"]; }
            set { this["CreateTime"] = value; }
        }

        // The message as the data object the save service writes.
        public DynamicObject DataEntity
        {
            get { return this; }
        }

        // A copy with the same values.
        public object Clone()
        {
            return OrmUtils.Clone(this, false, false);
        }
    }
}
