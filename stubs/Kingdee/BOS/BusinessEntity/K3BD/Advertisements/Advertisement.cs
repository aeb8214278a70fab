// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.Advertisements.Advertisement: a notice published to users.
using System;

namespace Kingdee.BOS.BusinessEntity.K3BD.Advertisements
{
    [Serializable]
    public class Advertisement
    {
        public string Code { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public char Type { get; set; }

        public string Url { get; set; }

        public string ImageUrl { get; set; }

        public DateTime PublishTime { get; set; }
    }
}
