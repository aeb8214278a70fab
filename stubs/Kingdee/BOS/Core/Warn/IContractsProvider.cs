// Stand-in for the platform's Kingdee.BOS.Core.Warn.IContractsProvider: finds the contacts of a customer or supplier for an alert.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn
{
    public interface IContractsProvider
    {
        List<WarnContractsInfo> GetContractsList(Context ctx, object id);
    }
}
