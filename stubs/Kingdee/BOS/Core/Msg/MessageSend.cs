// Stand-in for the platform's Kingdee.BOS.Core.Msg.MessageSend: a sent message of the outbox with its receivers (a data object).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Msg
{
    public class MessageSend : DynamicObject
    {
        public static readonly DynamicObjectType ReceiverEntityType = ReceiverEntity.CreateType();

        public static readonly DynamicObjectType MessageSendType = CreateType();

        public MessageSend(DynamicObjectType dt)
            : base(dt)
        {
        }

        private static DynamicObjectType CreateType()
        {
            // Stored in T_WF_MESSAGESEND by its id, the receivers in T_WF_MESSAGESENDRECEIVER; long content goes to T_WF_MESSAGECLOB.
            var dt = new DynamicObjectType("MessageSend", null, typeof(MessageSend), DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "T_WF_MESSAGESEND" });
            dt.RegisterSimpleProperty("Id", typeof(string), null, false, new SimplePropertyAttribute(true));
            dt.RegisterSimpleProperty("Title", typeof(string));
            dt.RegisterSimpleProperty("Content", typeof(string));
            dt.RegisterSimpleProperty("ContentClob", typeof(string), null, false, new DbIgnoreAttribute());
            dt.RegisterSimpleProperty("CreateTime", typeof(DateTime), DateTime.MinValue);
            dt.RegisterSimpleProperty("MsgType", typeof(int), 0);
            dt.RegisterSimpleProperty("SenderId", typeof(long), 0L);
            dt.RegisterSimpleProperty("FFileUpdate", typeof(string));
            dt.RegisterSimpleProperty("ReceiversDisp", typeof(string));
            dt.RegisterSimpleProperty("KeyValue", typeof(string));
            dt.RegisterSimpleProperty("ObjectTypeId", typeof(string));
            dt.RegisterCollectionProperty("Receivers", ReceiverEntityType);
            return dt;
        }

        public string Id
        {
            get { return this["Id"] as string; }
            set { this["Id"] = value; }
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

        public string ContentClob
        {
            get { return this["ContentClob"] as string; }
            set { this["ContentClob"] = value; }
        }

        public DateTime CreateTime
        {
            get { return (DateTime)this["CreateTime"]; }
            set { this["CreateTime"] = value; }
        }

        public int MsgType
        {
            get { return (int)this["MsgType"]; }
            set { this["MsgType"] = value; }
        }

        public long SenderId
        {
            get { return (long)this["SenderId"]; }
            set { this["SenderId"] = value; }
        }

        public string FFileUpdate
        {
            get { return this["FFileUpdate"] as string; }
            set { this["FFileUpdate"] = value; }
        }

        public string ReceiversDisp
        {
            get { return this["ReceiversDisp"] as string; }
            set { this["ReceiversDisp"] = value; }
        }

        public string KeyValue
        {
            get { return this["KeyValue"] as string; }
            set { this["KeyValue"] = value; }
        }

        public string ObjectTypeId
        {
            get { return this["ObjectTypeId"] as string; }
            set { this["ObjectTypeId"] = value; }
        }

        public ReceiverList Receivers
        {
            get { return new ReceiverList((DynamicObjectCollection)this["Receivers"]); }
        }

        // The receivers held in the "Receivers" collection property, seen as ReceiverEntity items.
        public class ReceiverList : IEnumerable<ReceiverEntity>
        {
            private readonly DynamicObjectCollection _items;

            public ReceiverList(DynamicObjectCollection items)
            {
                _items = items;
            }

            public int Count
            {
                get { return _items.Count; }
            }

            public void Add(ReceiverEntity item)
            {
                _items.Add(item);
            }

            public IEnumerator<ReceiverEntity> GetEnumerator()
            {
                return _items.Cast<ReceiverEntity>().GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        public class ReceiverEntity : DynamicObject
        {
            public ReceiverEntity(DynamicObjectType dt)
                : base(dt)
            {
            }

            internal static DynamicObjectType CreateType()
            {
                var dt = new DynamicObjectType("MessageSendReceiver", null, typeof(ReceiverEntity), DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "T_WF_MESSAGESENDRECEIVER" });
                dt.RegisterSimpleProperty("EntryId", typeof(string), null, false, new SimplePropertyAttribute(true));
                dt.RegisterComplexProperty("Receiver", MsgUser.UserType);
                dt.RegisterSimpleProperty("ReceiverId", typeof(long), 0L);
                dt.RegisterSimpleProperty("MessageSend", typeof(MessageSend), null, false, new DbIgnoreAttribute());
                return dt;
            }

            public MsgUser Receiver
            {
                get { return (MsgUser)this["Receiver"]; }
                set
                {
                    this["Receiver"] = value;
                    this["ReceiverId"] = value == null ? 0L : value.Id;
                }
            }

            public long Recevier_Id
            {
                get { return Receiver == null ? 0L : Receiver.Id; }
            }

            public MessageSend MessageSend
            {
                get { return (MessageSend)this["MessageSend"]; }
                set { this["MessageSend"] = value; }
            }
        }
    }
}
