// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.TableDefine: a view of a business-flow table definition: the table number that stands for a form's entity.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class TableDefine : DynamicObjectView
    {
        public TableDefine(DynamicObject obj)
            : base(obj)
        {
        }

        public int TableId
        {
            get { return BusinessFlowView.Get<int>(this.DataEntity, "TableId"); }
            set { this.DataEntity["TableId"] = value; }
        }

        public string FormId
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "FormId"); }
            set { this.DataEntity["FormId"] = value; }
        }

        public string EntityKey
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "EntityKey"); }
            set { this.DataEntity["EntityKey"] = value; }
        }

        public string TableNumber
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "TableNumber"); }
            set { this.DataEntity["TableNumber"] = value; }
        }

        public string TableName
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "TableName"); }
            set { this.DataEntity["TableName"] = value; }
        }

        public int Seq
        {
            get { return BusinessFlowView.Get<int>(this.DataEntity, "Seq"); }
            set { this.DataEntity["Seq"] = value; }
        }
    }
}
