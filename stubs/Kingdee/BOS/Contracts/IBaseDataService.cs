// Stand-in for the platform's Kingdee.BOS.Contracts.IBaseDataService, a service contract of this library.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Base.Object;

namespace Kingdee.BOS.Contracts
{
    public interface IBaseDataService
    {
        List<BaseDataRefResult> CheckBaseDataRefInfo(Context ctx, string baseDataFromId, object[] ids, Type pkType, List<ObjectTypeRef> exceptItems = null, int resultCount = -1);
    }
}
