// Stand-in for the platform's Kingdee.BOS.Core.Metadata.LookUpObjectEx: a look-up object with the sub-system it belongs to, named in the user's language.
namespace Kingdee.BOS.Core.Metadata
{
    public class LookUpObjectEx : LookUpObject
    {
        // The name in the user's language; kept as the look-up object's name.
        public new string Name
        {
            get { return base.Name; }
            set { base.Name = new LocaleValue(value); }
        }

        public string SubSysId { get; set; }

        public string SubSysName { get; set; }
    }
}
