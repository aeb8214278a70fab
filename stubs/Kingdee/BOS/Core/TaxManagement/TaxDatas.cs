// Stand-in for the platform's Kingdee.BOS.Core.TaxManagement.TaxDatas: the tax data a plug-in gives.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.TaxManagement
{
    [Serializable]
    public class TaxDatas
    {
        public List<TaxData> TaxDataList { get; set; }
    }
}
