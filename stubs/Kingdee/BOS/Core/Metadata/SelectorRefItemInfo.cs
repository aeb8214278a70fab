// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorRefItemInfo: a selected field that is a property of a referenced object, such as a base-data field's number.
namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorRefItemInfo : SelectorItemInfo
    {
        public SelectorRefItemInfo(string key)
            : base(key)
        {
        }

        // The referenced object's property: "FNumber" of "FCustId.FNumber".
        public string RefPropertyKey
        {
            get
            {
                int dot = (this.Key ?? string.Empty).IndexOf('.');
                return dot < 0 ? string.Empty : this.Key.Substring(dot + 1);
            }
        }
    }
}
