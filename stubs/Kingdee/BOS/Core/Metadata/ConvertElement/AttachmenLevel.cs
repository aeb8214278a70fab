// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.AttachmenLevel: the level an attachment hangs on.
namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    public enum AttachmenLevel
    {
        FormLevel = 0,
        Header = 1,
        Entry = 2,
        SubEntry = 3
    }
}
