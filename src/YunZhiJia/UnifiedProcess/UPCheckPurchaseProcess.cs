/*
 * Posts plain UnifiedProcessBaseData to check/open through the base Execute. It is not gated by
 * the enable switch, so it runs whether or not the unified process is started.
 */
using Kingdee.BOS.Msg;
using Kingdee.BOS.Msg.UnifiedProcessModel;
using Newtonsoft.Json;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPCheckPurchaseProcess<T> : AbstractUnifiedProcessExecute<UnifiedProcessBaseData, T>
    {
        private const string CHECK_PURCHASE_PART_URL = @"gateway/flowcenter/native/check/open?";

        public UPCheckPurchaseProcess(UnifiedProcessBaseData baseData)
            : base(baseData)
        {
        }

        protected override string GetApiPath
        {
            get { return CHECK_PURCHASE_PART_URL; }
        }
    }
}
