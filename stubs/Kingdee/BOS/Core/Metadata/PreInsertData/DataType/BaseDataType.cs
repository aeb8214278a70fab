// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.DataType.BaseDataType: a base-data form's type record (META_BaseDataType).
namespace Kingdee.BOS.Core.Metadata.PreInsertData.DataType
{
    public class BaseDataType : AbstractPreInsertData
    {
        public string Number { get; set; }

        public int StrategyType { get; set; }

        public int DataType { get; set; }

        public string ForbidStatus { get; set; }

        public string DocumentStatus { get; set; }

        public string SubSystemId { get; set; }

        public int Locked { get; set; }

        public long CreatorId { get; set; }

        public string CreateDate { get; set; }
    }
}
