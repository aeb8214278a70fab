// Stand-in for the platform's Kingdee.BOS.Core.TaxManagement.AbstractTaxManagementPlugin: the base of plug-ins that gather tax data to synchronise.
namespace Kingdee.BOS.Core.TaxManagement
{
    public abstract class AbstractTaxManagementPlugin
    {
        public Context Context { get; set; }

        public abstract TaxDatas GetData(GetTaxDataArgs args);
    }
}
