using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPChangeToDoToDeletedProcess<T> : AbstractUnifiedProcessExecute<ChangeToDoDataStatusData, T>
    {
        /// <summary>
        /// Deletes a to-do; the trailing "?" is required because the base class appends
        /// "accessToken=..." directly after it.
        /// </summary>
        private const string DEL_TODO_URL = @"gateway/flowcenter/native/todo/delete?";

        public UPChangeToDoToDeletedProcess(ChangeToDoDataStatusData delToDoData) 
            : base(delToDoData)
        {
        }

        protected override string GetApiPath
        {
            get { return DEL_TODO_URL; }
        }
    }
}
