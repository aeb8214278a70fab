// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.PreInsertDataDcxmlBinder: the binder of pre-insert data XML; it knows no element names of its own yet.
using Kingdee.BOS.Serialization;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class PreInsertDataDcxmlBinder : DcxmlBinder
    {
    }
}
