// Stand-in for the platform's Kingdee.BOS.Core.Metadata.LookUpObjectFilter: which look-up objects a listing returns.
namespace Kingdee.BOS.Core.Metadata
{
    public class LookUpObjectFilter
    {
        public bool IsAssistData { get; set; }

        public int BaseDataType { get; set; }

        public string Filter { get; set; }
    }
}
