using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPDealToDoByActivityIdProcess<T> : AbstractUnifiedProcessExecute<DealToDoByActivityIdData, T>
    {
        /// <summary>
        /// Handles to-dos by activity id; the trailing "?" is needed because the base class appends
        /// the access token query directly.
        /// </summary>
        private const string DEAL_TO_DO_ACTIVITY_PART_URL = @"gateway/flowcenter/native/todo/dealTodoByActivityId?";

        public UPDealToDoByActivityIdProcess(DealToDoByActivityIdData handledData)
            : base(handledData)
        {
        }

        protected override string GetApiPath
        {
            get { return DEAL_TO_DO_ACTIVITY_PART_URL; }
        }
    }
}
