// Stand-in for the platform's Kingdee.BOS.Core.Cloud.AnnouncementSimpleItem: an announcement's id and title.
namespace Kingdee.BOS.Core.Cloud
{
    public class AnnouncementSimpleItem
    {
        public long Id { get; set; }

        public string Title { get; set; }
    }
}
