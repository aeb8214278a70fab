/*
 * Sends each system-parameter event to a list of plug-ins, in list order, passing the same
 * event-args object to each one so a plug-in sees changes made by the ones before it.
 * FireBeforeVerify and FireBeforeSave stop at the first plug-in that sets Cancel. FireVerify,
 * FireSaveBillFailed and FireAfterSave always call every plug-in.
 */
using Kingdee.BOS.Core.SystemParameter.PlugIn;
using Kingdee.BOS.Core.SystemParameter.PlugIn.Args;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.PlugInProxy
{
    /// <summary>
    /// 系统参数插件代理
    /// <remarks>执行事件时，执行所有的插件</remarks>
    /// </summary>
    internal class SystemParameterServicePlugInProxy
    {
        /// <summary>
        /// The list reference is kept as given, so later changes to the caller's list affect which
        /// plug-ins run; a null list makes every Fire method throw.
        /// </summary>
        private List<AbstractSystemParameterServicePlugIn> _plugIns;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="plugIns"></param>
        public SystemParameterServicePlugInProxy(List<AbstractSystemParameterServicePlugIn> plugIns) {
            _plugIns = plugIns;
        }
        /// <summary>
        /// 保存之前校验系统参数
        /// </summary>
        /// <param name="e"></param>
        public void FireBeforeVerify(BeforeVerifyEventArgs e) {
            foreach (var plugIn in this._plugIns) {
                plugIn.BeforeVerify(e);
                // Once a plug-in cancels, the remaining plug-ins are not called, and the caller
                // must read e.Cancel to stop verification.
                if (e.Cancel) break;
            }
        }
        /// <summary>
        /// 系统参数进行校验
        /// </summary>
        /// <param name="e"></param>
        public void FireVerify(VerifyEventArgs e) {
            foreach (var plugIn in this._plugIns) {
                // There is no cancel check here, so every plug-in runs even if an earlier one
                // reported an error.
                plugIn.Verify(e);
            }
        }

        /// <summary>
        /// 系统参数保存之前
        /// </summary>
        /// <param name="e"></param>
        public void FireBeforeSave(BeforeSaveEventArgs e) {
            foreach (var plugIn in this._plugIns) {
                plugIn.BeforeSave(e);
                if (e.Cancel) break;
            }
        }
        /// <summary>
        /// 系统参数保存失败
        /// </summary>
        /// <param name="e"></param>
        public void FireSaveBillFailed(SaveBillFailedEventArgs e) {
            foreach (var plugIn in this._plugIns) {
                plugIn.SaveBillFailed(e);           
            }
        }
        /// <summary>
        /// 系统参数保存之后
        /// </summary>
        /// <param name="e"></param>
        public void FireAfterSave(AfterSaveEventArgs e) {
            foreach (var plugIn in this._plugIns) {
                plugIn.AfterSave(e);               
            }
        }
    }
}
