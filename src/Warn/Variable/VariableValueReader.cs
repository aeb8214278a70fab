/*
 * Heads the reader chain that the factory creates. Rows of public data are read here directly by
 * the select field name. Every other row is passed on through the bill status, base data, base
 * property, decimal, combo and default readers.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Warn;

namespace Kingdee.BOS.App.Core.Warn.Variable
{
    /// <summary>
    /// 预警表单变量值提取类：
    /// <remarks>
    ///     继承时候需要重写：TryGetDisplay=》解决显示值
    /// </remarks>
    /// </summary>
    public class VariableValueReader : AbstractVariableValueReader
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the null initializer on
        /// _nextReader, though written below, does not undo this assignment.
        /// </summary>
        public VariableValueReader(){
            this._nextReader = new BillStatusVariableValueReader();
        }

        private AbstractVariableValueReader _nextReader = null;
        public override AbstractVariableValueReader NextReader
        {
            get
            {
                return this._nextReader;
            }
        }

        /// <summary>
        /// 解析字段显示值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGetDisplay(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            if (warnRowData.IsExistsField(wsField.SelectFieldName))
            {
                val = warnRowData[wsField.SelectFieldName];
                return true;
            }
            val = null;
            return false;
        }

        /// <summary>
        /// 解析字段值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGet(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            if (warnRowData.IsExistsField(wsField.SelectFieldName))
            {
                val = warnRowData[wsField.SelectFieldName];
                return true;
            }
            val = null;
            return false;
        }

        /// <summary>
        /// 有效性处理
        ///<remarks>
        ///     At-BOS 字段（默认）
        ///</remarks>
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public override bool IsValid(WarnRowData warnRowData, WarnVariableField wsField) {
            // Acceptance depends on the row's data type rather than the field type. So in public
            // data rows, status, base data and numeric fields all get their plain stored value.
            if (warnRowData.WarnDataType == WarnDataType.PublicData) {
                return true;
            }
            return false;
        }
    }
}
