// Stand-in for the platform's Kingdee.BOS.Core.MainConsole.CardCacheDataObject: a cached card data row.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.MainConsole
{
    public class CardCacheDataObject
    {
        public int CardId { get; set; }

        public string FormId { get; set; }

        public string SchemaId { get; set; }

        public int UserId { get; set; }

        public string OperateType { get; set; }

        public string ValueObject { get; set; }

        public DateTime LastUpdateTime { get; set; }
    }
}
