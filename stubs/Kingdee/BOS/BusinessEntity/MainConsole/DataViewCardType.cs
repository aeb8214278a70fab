// Stand-in for the platform's Kingdee.BOS.BusinessEntity.MainConsole.DataViewCardType: the kinds of data-view card.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.MainConsole
{
    public enum DataViewCardType
    {
        Standard = 0,
        Custom = 1
    }
}
