// Stand-in for the platform's Kingdee.BOS.BusinessEntity.MainConsole.H5SmartDataViewCards: the data-view cards of a mobile console card.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.MainConsole
{
    public class H5SmartDataViewCards
    {
        public string Title { get; set; }

        public List<FilterCardInfo> FilterCardsInfo { get; set; }
    }
}
