// Stand-in for the platform's Kingdee.BOS.Core.Objects.MainConsole.LayoutCardCacheData: a row of a console card's cached data.
using System;

namespace Kingdee.BOS.Core.Objects.MainConsole
{
    public class LayoutCardCacheData
    {
        public long Fid { get; set; }

        public bool ForbitStatus { get; set; }

        public long CreatorId { get; set; }

        public DateTime CreateTime { get; set; }

        public byte[] Condition { get; set; }

        public byte[] LoadData { get; set; }

        public string ObjectType { get; set; }

        public DateTime UpdateTime { get; set; }

        public string ExtandParameter { get; set; }

        public string CacheType { get; set; }

        public string Remarks { get; set; }
    }
}
