// Stand-in for the platform's Kingdee.BOS.Core.Interaction.OperateOptionExt: named settings of an operation's options that
// concern its caller (interaction answers, selected rows, the workflow's callback input).
using System.Collections.Generic;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.Interaction
{
    public static class OperateOptionExt
    {
        // The answers the user gave to an operation's questions.
        private const string InteractionFlag = "InteractionFlag";

        // Where the rows of this call begin in the caller's whole list (0 when the call has them all).
        public static int GetEntityListStartIndex(OperateOption option)
        {
            return option == null ? 0 : option.GetVariableValue<int>("EntityListStartIndex", 0);
        }

        public static bool GetIgnoreInteractionFlag(this OperateOption option)
        {
            return option.GetVariableValue<bool>("IgnoreInteractionFlag", false);
        }

        public static void SetIgnoreInteractionFlag(this OperateOption option, bool value)
        {
            option.SetVariableValue("IgnoreInteractionFlag", value);
        }

        public static void ClearInteractionFlag(this OperateOption option)
        {
            option.RemoveVariable(InteractionFlag);
        }

        public static IEnumerable<ListSelectedRow> GetBillOperationSelectedRows(this OperateOption option)
        {
            return option.GetVariableValue<IEnumerable<ListSelectedRow>>("BillOperationSelectedRows", null);
        }

        public static void SetBillOperationSelectedRows(this OperateOption option, IEnumerable<ListSelectedRow> rows)
        {
            option.SetVariableValue("BillOperationSelectedRows", rows);
        }

        public static bool GetOperateResultForwardDoFlag(this OperateOption option)
        {
            return option.GetVariableValue<bool>("OperateResultForwardDoFlag", false);
        }

        public static IInParameter GetWfFuncInParameter(this OperateOption option)
        {
            return option.GetVariableValue<IInParameter>("WfFuncInParameter", null);
        }

        public static void ClearWfFuncVariable(this OperateOption option)
        {
            option.RemoveVariable("WfFuncInParameter");
            option.WfCallBackFunc = null;
        }
    }
}
