// Stand-in for the platform's Kingdee.BOS.VerificationHelper.Verifiers.FeatureVerifier: the licence check of
// features. No licence server is here, so every feature is refused.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.VerificationHelper.Verifiers
{
    public static class FeatureVerifier
    {
        public static Dictionary<string, bool> CheckFeatures(Context ctx, List<string> featureIds)
        {
            return (featureIds ?? new List<string>()).Distinct().ToDictionary(id => id, id => false);
        }

        public static bool CheckFeature(Context ctx, string featureId)
        {
            return false;
        }
    }
}
