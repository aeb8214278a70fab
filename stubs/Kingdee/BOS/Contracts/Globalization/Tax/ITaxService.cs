// Stand-in for the platform's Kingdee.BOS.Contracts.Globalization.Tax.ITaxService, a service contract of this library.
using System.Collections.Generic;
using Kingdee.BOS.Core.Globalization.Tax;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Contracts.Globalization.Tax
{
    public interface ITaxService
    {
        List<TaxRule> Load(Context ctx, OQLFilter filter);

        TaxRuleResult GetResult(Context ctx, TaxRuleConditionParam param, List<TaxRule> taxRulesList);
    }
}
