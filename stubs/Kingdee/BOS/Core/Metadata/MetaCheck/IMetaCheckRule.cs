// Stand-in for the platform's Kingdee.BOS.Core.Metadata.MetaCheck.IMetaCheckRule: a check run on metadata of some models.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.MetaCheck
{
    public interface IMetaCheckRule
    {
        // The ids of the models the check is for.
        List<int> FitDomainModelIds { get; }
    }
}
