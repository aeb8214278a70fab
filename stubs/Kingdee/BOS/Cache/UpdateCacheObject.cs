// Stand-in for the platform's Kingdee.BOS.Cache.UpdateCacheObject: a cache-update notice sent to the management centre.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Cache
{
    public class UpdateCacheObject
    {
        public string Area { get; set; }

        public string Region { get; set; }

        public List<string> ByKey { get; set; }

        public List<string> ByTags { get; set; }

        public UpdateCacheType UpdateType { get; set; }

        public string ActionName { get; set; }

        public string ActionParas { get; set; }

        public string CheckCode { get; set; }

        public DateTime CheckTime { get; set; }

        public string CurrentVersion { get; set; }

        public string CurrentSiteId { get; set; }

        public string MachineName { get; set; }
    }
}
