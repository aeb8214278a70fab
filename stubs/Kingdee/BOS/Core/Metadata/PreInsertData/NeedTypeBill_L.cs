// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.NeedTypeBill_L: the localized name of a form that has bill types.
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class NeedTypeBill_L : AbstractPreInsertData_L
    {
        public string Description { get; set; }
    }
}
