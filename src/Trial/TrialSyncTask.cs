using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.Trial;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.Trial
{
    /// <summary>
    /// Brings the trials offered by the licence into T_BAS_TRIALINFO through TrialInfoWriter.
    /// </summary>
    public class TrialSyncTask
    {
        private readonly Context ctx;

        public TrialSyncTask(Context ctx)
        {
            this.ctx = ctx;
        }

        public void SyncTrialInfo()
        {
            List<TrialInfo> trialInfoList = TrialUtils.GetLicenseTrialInfos(this.ctx);
            Logger.Debug("TRI", "TrialSyncTask trials from licence: " + trialInfoList.Count);
            if (trialInfoList.Count == 0)
            {
                return;
            }
            new TrialInfoWriter().UpdateOrInsertTrialInfo(this.ctx, trialInfoList);
        }
    }
}
