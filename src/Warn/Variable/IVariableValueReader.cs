using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn.Variable{
    /// <summary>
    /// 变量值读取器
    /// </summary>
    public interface IVariableValueReader {
        /// <summary>
        /// LCID
        /// </summary>
        int LCID { get;}

        /// <summary>
        /// 设置LCID
        /// </summary>
        /// <param name="lcid"></param>
        void SetLCID(int lcid = 2052);
        
        /// <summary>
        /// 设置Level
        /// </summary>
        /// <param name="level"></param>
        void SetLevel(int level);

        /// <summary>
        /// 尝试取得显示值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        bool TryGetDisplayValue(WarnRowData warnRowData, WarnVariableField wsField, out object val);

        /// <summary>
        /// 尝试获取值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        bool TryGetValue(WarnRowData warnRowData, WarnVariableField wsField, out object val);


        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        object GetValue(WarnRowData warnRowData,WarnVariableField wsField);


        /// <summary>
        /// 获取显示值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        object GetDisplayValue(WarnRowData warnRowData, WarnVariableField wsField);
    }
}
