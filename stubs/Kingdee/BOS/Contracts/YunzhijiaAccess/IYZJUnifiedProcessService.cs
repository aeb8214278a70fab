// Stand-in for the platform's Kingdee.BOS.Contracts.YunzhijiaAccess.IYZJUnifiedProcessService: the chat platform's unified to-do calls, implemented by this library's YZJUnifiedProcessService.
using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.Contracts.YunzhijiaAccess
{
    public interface IYZJUnifiedProcessService
    {
        UnifiedProcessResult<T> InitModelData<T>(Context ctx, InitData initData);
        UnifiedProcessResult<T> SendToDoMsg<T>(Context ctx, ToDoData toDoData);
        UnifiedProcessResult<T> CopyMsg<T>(Context ctx, CopyData copyData);
        UnifiedProcessResult<T> DelTodoMsg<T>(Context ctx, ChangeToDoDataStatusData delToDoData);
        UnifiedProcessResult<T> ChangeTodoStatusToHandled<T>(Context ctx, ChangeToDoDataStatusData changeToDoToHandledData);
        UnifiedProcessResult<T> ChangeCopyDataToReaded<T>(Context ctx, ChangeCopyDataStatusData copyData);
        UnifiedProcessResult<T> ChangeProssToDeleted<T>(Context ctx, ChangeProcessDataStatusData processData);
        UnifiedProcessResult<T> ChangeProssToCompleted<T>(Context ctx, ChangeProcessDataStatusData processData);
        UnifiedProcessResult<T> ChangeProcessToReset<T>(Context ctx, ChangeProcessDataStatusData processData);
        UnifiedProcessResult<T> RegistCallBack<T>(Context ctx, RegisterCallBackData registData);
        UnifiedProcessResult<T> SaveDraft<T>(Context ctx, DraftSaveData draftData);
        UnifiedProcessResult<T> DealToDoByActivityId<T>(Context ctx, DealToDoByActivityIdData dealToDoByActivityIdData);
        UnifiedProcessResult<T> CheckPurchase<T>(Context ctx, UnifiedProcessBaseData baseData);
    }
}
