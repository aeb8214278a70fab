// Stand-in for the platform's Kingdee.BOS.Core.Objects.OnLineView.OnLineView: where a stored file's online preview lies.
namespace Kingdee.BOS.Core.Objects.OnLineView
{
    public class OnLineView
    {
        public string SwfLocationPath { get; set; }

        public string PreviewFilePath { get; set; }

        public int SwfCount { get; set; }
    }
}
