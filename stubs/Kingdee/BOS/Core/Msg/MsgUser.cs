// Stand-in for the platform's Kingdee.BOS.Core.Msg.MsgUser: a user as a message refers to it (a data object).
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Msg
{
    public class MsgUser : DynamicObject
    {
        public static readonly DynamicObjectType UserType = CreateType();

        public MsgUser(DynamicObjectType dt)
            : base(dt)
        {
        }

        private static DynamicObjectType CreateType()
        {
            var dt = new DynamicObjectType("MsgUser", null, typeof(MsgUser), DataEntityTypeFlag.Class);
            dt.RegisterSimpleProperty("Id", typeof(long), 0L);
            return dt;
        }

        public long Id
        {
            get { return (long)this["Id"]; }
            set { this["Id"] = value; }
        }
    }
}
