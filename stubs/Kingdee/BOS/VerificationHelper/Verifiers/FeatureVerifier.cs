// Stand-in for the platform's Kingdee.BOS.VerificationHelper.Verifiers.FeatureVerifier: the licence check of
// features. No licence server is here, so every feature is refused: CheckFeatures answers false for each, and
// CheckFeature, whose callers heed no answer, throws the refusal as OnlyViewVerifier does.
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
            throw new KDException("BOS", string.Format("The licence does not allow the feature {0}: no licence server is reachable.", featureId));
        }
    }
}
