// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpWhiteListView: data of the data protection (CVP) service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpWhiteListView
    {
        public List<CvpWhiteListItem> Items { get; set; }
    }
}
