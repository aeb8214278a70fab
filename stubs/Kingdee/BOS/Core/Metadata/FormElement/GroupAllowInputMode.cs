// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.GroupAllowInputMode: the values of a form group's AllowEidt setting (1 lets groups be edited).
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public static class GroupAllowInputMode
    {
        public const int NotAllow = 0;
    }
}
