// Stand-in for the platform's Kingdee.BOS.App.Data.CommonTransactionScope: the base of the platform's transaction scopes.
namespace Kingdee.BOS.App.Data
{
    public abstract class CommonTransactionScope
    {
        public abstract void Complete();
    }
}
