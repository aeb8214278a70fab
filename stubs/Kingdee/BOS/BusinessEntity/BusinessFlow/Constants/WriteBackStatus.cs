// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.Constants.WriteBackStatus: the write-back kind a rule row carries (its WT); 2 is the closing kind.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow.Constants
{
    public enum WriteBackStatus
    {
        Normal = 0,
        Cancel = 2
    }
}
