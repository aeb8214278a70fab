// Stand-in for the platform's Kingdee.BOS.Core.Cloud.AnnouncementItem: an announcement with its content and date.
using System;

namespace Kingdee.BOS.Core.Cloud
{
    public class AnnouncementItem
    {
        public long Id { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public DateTime PublishDate { get; set; }
    }
}
