// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.MessageEntity: a message-centre message, a typed view over its data row.
using System;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class MessageEntity
    {
        public static readonly DynamicObjectType MessageEntityType = CreateType();

        // The data row the message reads and writes.
        public DynamicObject DataEntity { get; private set; }

        public MessageEntity() : this(new DynamicObject(MessageEntityType))
        {
        }

        public MessageEntity(DynamicObjectType dt) : this(new DynamicObject(dt))
        {
        }

        public MessageEntity(DynamicObject dataEntity)
        {
            this.DataEntity = dataEntity;
        }

        // A row of the message type seen as a message.
        public static explicit operator MessageEntity(DynamicObject dataEntity)
        {
            return dataEntity == null ? null : new MessageEntity(dataEntity);
        }

        public object this[string propertyName]
        {
            get { return this.DataEntity[propertyName]; }
            set { this.DataEntity[propertyName] = value; }
        }

        // A copy of the message over a copy of its row.
        public object Clone()
        {
            return new MessageEntity((DynamicObject)OrmUtils.Clone(this.DataEntity, false, false));
        }

        private static DynamicObjectType CreateType()
        {
            // Stored in the message table T_WF_MESSAGE by its message id, one column a property, as the platform's messages are.
            DynamicObjectType dt = new DynamicObjectType("MessageEntity", null, typeof(DynamicObject), DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "T_WF_MESSAGE" });
            dt.RegisterSimpleProperty("MessageId", typeof(string), null, false, new SimplePropertyAttribute(true));
            dt.RegisterSimpleProperty("Title", typeof(string));
            dt.RegisterSimpleProperty("Content", typeof(string));
            dt.RegisterSimpleProperty("MsgType", typeof(MessageType));
            dt.RegisterSimpleProperty("ObjectTypeId", typeof(string));
            dt.RegisterSimpleProperty("KeyValue", typeof(string));
            dt.RegisterSimpleProperty("AttachData", typeof(string));
            dt.RegisterSimpleProperty("SenderId", typeof(long));
            dt.RegisterSimpleProperty("ReceiverId", typeof(long));
            dt.RegisterSimpleProperty("ReceiversDisp", typeof(string));
            dt.RegisterSimpleProperty("CreateTime", typeof(DateTime));
            return dt;
        }

        public string MessageId
        {
            get { return (string)this["MessageId"]; }
            set { this["MessageId"] = value; }
        }

        public string Title
        {
            get { return (string)this["Title"]; }
            set { this["Title"] = value; }
        }

        public string Content
        {
            get { return (string)this["Content"]; }
            set { this["Content"] = value; }
        }

        public MessageType MsgType
        {
            get { return (MessageType)this["MsgType"]; }
            set { this["MsgType"] = value; }
        }

        public string ObjectTypeId
        {
            get { return (string)this["ObjectTypeId"]; }
            set { this["ObjectTypeId"] = value; }
        }

        public string KeyValue
        {
            get { return (string)this["KeyValue"]; }
            set { this["KeyValue"] = value; }
        }

        public string AttachData
        {
            get { return (string)this["AttachData"]; }
            set { this["AttachData"] = value; }
        }

        public long SenderId
        {
            get { return Convert.ToInt64(this["SenderId"]); }
            set { this["SenderId"] = value; }
        }

        public long ReceiverId
        {
            get { return Convert.ToInt64(this["ReceiverId"]); }
            set { this["ReceiverId"] = value; }
        }

        public string ReceiversDisp
        {
            get { return (string)this["ReceiversDisp"]; }
            set { this["ReceiversDisp"] = value; }
        }

        public DateTime CreateTime
        {
            get { return Convert.ToDateTime(this["CreateTime"]); }
            set { this["CreateTime"] = value; }
        }
    }
}
