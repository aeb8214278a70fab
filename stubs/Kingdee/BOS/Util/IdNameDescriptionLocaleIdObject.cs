// Stand-in for the platform's Kingdee.BOS.Util.IdNameDescriptionLocaleIdObject: an id with its name and description in one locale.
namespace Kingdee.BOS.Util
{
    public class IdNameDescriptionLocaleIdObject : IdNameLocaleIdObject
    {
        public string Description { get; set; }
    }
}
