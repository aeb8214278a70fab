// Stand-in for the platform's Kingdee.BOS.Core.TaxManagement.GetTaxDataArgs: what a tax management plug-in is asked for data with.
using System;

namespace Kingdee.BOS.Core.TaxManagement
{
    [Serializable]
    public class GetTaxDataArgs
    {
        public TaxAdministration TaxAdministration { get; set; }
    }
}
