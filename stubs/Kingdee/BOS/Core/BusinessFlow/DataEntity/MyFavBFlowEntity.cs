// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.DataEntity.MyFavBFlowEntity: a user's favourite business flow in an organisation (table t_BF_MyFavourite).
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow.DataEntity
{
    public class MyFavBFlowEntity : DynamicObjectView
    {
        public static readonly DynamicObjectType MyFavBFlowEntityType = CreateType();

        public MyFavBFlowEntity(DynamicObject obj)
            : base(obj)
        {
        }

        public int Id
        {
            get { return (int)this.DataEntity["Id"]; }
            set { this.DataEntity["Id"] = value; }
        }

        public long PublishEntryId
        {
            get { return (long)this.DataEntity["PublishEntryId"]; }
            set { this.DataEntity["PublishEntryId"] = value; }
        }

        public long UserId
        {
            get { return (long)this.DataEntity["UserId"]; }
            set { this.DataEntity["UserId"] = value; }
        }

        public long OrgId
        {
            get { return (long)this.DataEntity["OrgId"]; }
            set { this.DataEntity["OrgId"] = value; }
        }

        private static DynamicObjectType CreateType()
        {
            DynamicObjectType dt = new DynamicObjectType("t_BF_MyFavourite", null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "t_BF_MyFavourite" });
            dt.RegisterSimpleProperty("Id", typeof(int), 0, false, new SimplePropertyAttribute(true) { Alias = "FID" });
            dt.RegisterSimpleProperty("PublishEntryId", typeof(long), 0L, false, new SimplePropertyAttribute { Alias = "FPublishEntryId" });
            dt.RegisterSimpleProperty("UserId", typeof(long), 0L, false, new SimplePropertyAttribute { Alias = "FUserID" });
            dt.RegisterSimpleProperty("OrgId", typeof(long), 0L, false, new SimplePropertyAttribute { Alias = "FOrgId" });
            return dt;
        }
    }
}
