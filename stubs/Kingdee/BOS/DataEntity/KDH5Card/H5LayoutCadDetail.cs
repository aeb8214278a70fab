// Stand-in for the platform's Kingdee.BOS.DataEntity.KDH5Card.H5LayoutCadDetail: a card placed in a column of a mobile layout.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.DataEntity.KDH5Card
{
    public class H5LayoutCadDetail
    {
        public long SoultionID { get; set; }

        public long CardId { get; set; }

        public long CardTypeID { get; set; }

        public DynamicObject CardTypeDynamicObjct { get; set; }

        public DynamicObject DetailDynamicObjct { get; set; }

        public int ColumnIndex { get; set; }

        public int ColumnOrder { get; set; }

        public long DetailEntryID { get; set; }

        public bool IsAddCard { get; set; }

        public bool IsAllowRepeat { get; set; }

        public bool IsDeleteCard { get; set; }

        public int LayoutColumns { get; set; }
    }
}
