// Stand-in for the platform's Kingdee.BOS.Util.IdNameLocaleIdObject: an id with its name in one locale.
namespace Kingdee.BOS.Util
{
    public class IdNameLocaleIdObject
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int LocaleId { get; set; }
    }
}
