/*
 * Turns bill status field values into their status names for display and hands every other field
 * to the base data reader. The raw value is not overridden, so it comes from the inherited lookup
 * by select field name. The display lookup uses the form field key instead.
 */
using System.Linq;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn.Variable
{
    /// <summary>
    /// 单据状态变量读取器
    /// </summary>
    public class BillStatusVariableValueReader : AbstractVariableValueReader
    {
        private AbstractVariableValueReader _nextReader = null;
        public BillStatusVariableValueReader() {
            // Builds the rest of the chain, starting with the base data reader.
            this._nextReader = new BaseFieldVariableValueReader();
        }
        public override AbstractVariableValueReader NextReader
        {
            get
            {
                return this._nextReader;
            }
        }

        /// <summary>
        /// TryGetDisplay
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected override bool TryGetDisplay(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            if (warnRowData.IsExistsField(wsField.FormField.Key))
            {
                var billStatusField = wsField.FormField as BillStatusField;
                object value = warnRowData[wsField.FormField.Key];
                // The stored value is compared as a string with StatusValue; a null or unmatched
                // value gives empty text.
                var statusItem = value == null ? null : billStatusField.StatusItems.FirstOrDefault(x => x.StatusValue == value.ToString());
                if (statusItem == null)
                {
                    val = string.Empty;
                }
                else if (this._lcid!=null)
                {
                    val = statusItem.StatusName[this._lcid.Value];
                }
                else
                {
                    val = statusItem.StatusName;
                }
                return true;
            }
            val = null;
            return false;
        }
         
        /// <summary>
        /// 有效性处理：状态栏
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public override bool IsValid(WarnRowData warnRowData, WarnVariableField wsField) {
            // Status fields are claimed here, before the base data reader can see them.
            if (wsField.FormField is BillStatusField) {
                return true;
            }
            return false;
        }
    }
}
