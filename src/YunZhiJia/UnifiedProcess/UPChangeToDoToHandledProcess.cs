using Kingdee.BOS.Msg;
using Kingdee.BOS.Msg.UnifiedProcessModel;
using Newtonsoft.Json;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPChangeToDoToHandledProcess<T> : AbstractUnifiedProcessExecute<ChangeToDoDataStatusData, T>
    {
        /// <summary>
        /// Marks a to-do done; the trailing "?" is required because the base class appends
        /// "accessToken=..." directly after it.
        /// </summary>
        private const string CHANGE_TODO_HANDLED_URL = @"gateway/flowcenter/native/todo/done?";

        public UPChangeToDoToHandledProcess(ChangeToDoDataStatusData handledData)
            : base(handledData)
        {
        }

        protected override string GetApiPath
        {
            get { return CHANGE_TODO_HANDLED_URL; }
        }
    }
}
