/*
 * Saves a draft by posting DraftSaveData to draft/save. It runs only while the unified process is
 * started; otherwise Execute fails without a request.
 */
using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPDraftSaveProcess<T> : AbstractUnifiedProcessExecute<DraftSaveData, T>
    {
        private const string DRAFT_SAVE_URL = @"gateway/flowcenter/native/draft/save?";

        public UPDraftSaveProcess(DraftSaveData handledData)
            : base(handledData, true)
        {
        }

        protected override string GetApiPath
        {
            get { return DRAFT_SAVE_URL; }
        }
    }
}
