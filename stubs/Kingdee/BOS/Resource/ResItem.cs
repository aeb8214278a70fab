// Stand-in for the platform's Kingdee.BOS.Resource.ResItem: one named text of a resource set.
namespace Kingdee.BOS.Resource
{
    public class ResItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
