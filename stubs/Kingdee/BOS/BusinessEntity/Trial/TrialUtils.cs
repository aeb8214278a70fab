// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Trial.TrialUtils: trial values are sealed by the licence
// component, which is not here; nothing can be sealed or opened, and no function is granted for trial.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.Trial
{
    public static class TrialUtils
    {
        // Sealing fails here, so the value is kept as given (as the library's own writer does on failure).
        public static string Encrypt(string value, string salt)
        {
            return value;
        }

        // Opening fails here, which the callers read as an empty value.
        public static string Decrypt(string value, string salt)
        {
            return string.Empty;
        }

        // The licence component grants no function for trial, so there is nothing to record.
        public static void SetCanBuyFeatureUnTrial(Context ctx, TrialInfo trialInfo)
        {
        }

        // The trials the licence server offers: it refuses, so there are none.
        public static List<TrialInfo> GetLicenseTrialInfos(Context ctx)
        {
            return new List<TrialInfo>();
        }
    }
}
