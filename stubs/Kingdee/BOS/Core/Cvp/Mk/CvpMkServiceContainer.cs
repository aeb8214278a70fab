// Stand-in for the platform's Kingdee.BOS.Core.Cvp.Mk.CvpMkServiceContainer: the masking services of a masking type's rules; the platform's masking modes are not rebuilt here.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp.Mk
{
    public static class CvpMkServiceContainer
    {
        public static List<AbstractCvpMkService> GetCvpMkServices(List<CvpMkRuleDetail> rules)
        {
            throw new NotSupportedException("stand-in: CvpMkServiceContainer.GetCvpMkServices");
        }
    }
}
