// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.DataType.BaseDataType_L: a base-data type's name in one locale.
namespace Kingdee.BOS.Core.Metadata.PreInsertData.DataType
{
    public class BaseDataType_L : AbstractPreInsertData_L
    {
    }
}
