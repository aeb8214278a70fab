/*
 * Fans each operation-service event out to a list of AbstractOperationServicePlugIn instances.
 * Each Fire method calls the matching hook on each plug-in in list order and passes the same
 * argument object to all of them, so a plug-in sees changes made by those before it. An exception
 * from one plug-in ends the loop, and the remaining plug-ins are not called.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.PlugInProxy
{
    /// <summary>
    /// 操作服务插件代理，保存/审核等操作
    /// </summary>
    internal class OperationServicePlugInProxy
    {
        /// <summary>
        /// The list passed to the constructor is kept by reference, so RegisterPlugIn adds to the
        /// caller's list, and changes the caller makes to it are seen here.
        /// </summary>
        private List<AbstractOperationServicePlugIn> _plugIns;

        internal OperationServicePlugInProxy(List<AbstractOperationServicePlugIn> plugIns)
        {
            _plugIns = plugIns;
        }

        internal void RegisterPlugIn(AbstractOperationServicePlugIn plugIn)
        {
            // Calling this from inside a Fire loop would change the list while it is being
            // enumerated, which List<T> rejects with an InvalidOperationException.
            _plugIns.Add(plugIn);
        }

        internal void SetSubBusinessInfo(BusinessInfo subBusinessInfo)
        {
            // Assigns the same BusinessInfo to every plug-in registered so far; plug-ins
            // registered afterward do not receive it.
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                plugIn.SubBusinessInfo = subBusinessInfo;
            }
        }

        /// <summary>
        /// 操作选项完成
        /// </summary>
        internal virtual void FireOnPrepareOperationServiceOption(OnPrepareOperationServiceEventArgs e)
        {
            // Several Fire methods are virtual, so a derived proxy can replace how an event is
            // dispatched.
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                plugIn.OnPrepareOperationServiceOption(e);
            }
        }

        /// <summary>
        /// 添加校验器
        /// </summary>
        internal void FireOnAddValidators(AddValidatorsEventArgs e)
        {
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                plugIn.OnAddValidators(e);
            }
        }
        /// <summary>
        /// 自动取数
        /// </summary>
        internal void FirePreparePropertys(PreparePropertysEventArgs e)
        {
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                plugIn.OnPreparePropertys(e);
            }
        }
        
        /// <summary>
        /// 操作之前
        /// </summary>
        internal void FireBeforeDoSaveExecute(BeforeDoSaveExecuteEventArgs e)
        {
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                plugIn.BeforeDoSaveExecute(e);
            }
        }

        /// <summary>
        /// 开始操作事务
        /// </summary>
        /// <param name="e"></param>
        internal virtual void FireBeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                plugIn.BeginOperationTransaction(e);
            }
        }

        /// <summary>
        /// 事务操作完成
        /// </summary>
        internal virtual void FireEndOperationTransaction(EndOperationTransactionArgs e)
        {
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                plugIn.EndOperationTransaction(e);
            }
        }

        internal virtual void FireInitializeOperationResult(IOperationResult e)
        {
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                // Every plug-in receives the same IOperationResult instance, so entries added by
                // one are visible to the next.
                plugIn.InitializeOperationResult(e);
            }
        }

        /// <summary>
        /// 结束事务
        /// </summary>
        internal virtual void FireAfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                plugIn.AfterExecuteOperationTransaction(e);
            }
        }

        internal virtual void FireBeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                plugIn.BeforeExecuteOperationTransaction(e);
            }
        }

        /// <summary>
        /// 数据回滚
        /// </summary>
        internal virtual void FireRollbackData(OperationRollbackDataArgs e)
        {
            // The rollback arguments go to every plug-in in the same list order as the other
            // events.
            foreach (AbstractOperationServicePlugIn plugIn in _plugIns)
            {
                plugIn.RollbackData(e);
            }
        }
    }
}
