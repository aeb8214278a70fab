// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.TableDefineType: the data type of a business-flow table definition (which form and entity a table number stands for).
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class TableDefineType : DynamicObjectType
    {
        public TableDefineType(string tableName)
            : base(tableName, null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = tableName })
        {
            BusinessFlowView.Column(this, "TableId", typeof(int), "FTableId", true);
            BusinessFlowView.Column(this, "FormId", typeof(string), "FFormId");
            BusinessFlowView.Column(this, "EntityKey", typeof(string), "FEntityKey");
            BusinessFlowView.Column(this, "TableNumber", typeof(string), "FTableNumber");
            BusinessFlowView.Column(this, "TableName", typeof(string), "FTableName");
            BusinessFlowView.Column(this, "Seq", typeof(int), "FSeq");
        }
    }
}
