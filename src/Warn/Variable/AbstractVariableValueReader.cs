using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn.Variable
{
	/// <summary>
	/// 抽象类与变量值读取接口
	/// <remarks>
	///     交于子类实现
	/// </remarks>
	/// </summary>
	public abstract class AbstractVariableValueReader : IVariableValueReader
	{
        /// <summary>层级ID</summary>
        protected int Level = 0;
        /// <summary>语言ID</summary>
        protected int? _lcid = 0;

        /// <summary>
        /// 是否有效
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public abstract bool IsValid(WarnRowData warnRowData, WarnVariableField wsField);

        /// <summary>
        /// 解析值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected abstract bool TryGetDisplay(WarnRowData warnRowData, WarnVariableField wsField, out object val);

        /// <summary>
        /// 下一个Reader
        /// </summary>
        public virtual AbstractVariableValueReader NextReader
        {
            // The base reader ends the chain; each concrete reader overrides this to name the next
            // reader it falls back to.
            get
            {
                return null;
            }
        }

        /// <summary>
        /// 语言ID
        /// </summary>
        public virtual int LCID
        {
            // Falls back to 2052 only while _lcid is null; since the field starts at 0, a reader
            // never given SetLCID reports 0, not 2052.
            get { return _lcid ?? 2052; }
        }

        /// <summary>
        /// 设置语言ID
        /// </summary>
        /// <param name="lcid"></param>
        public virtual void SetLCID(int lcid = 2052) {
            _lcid = lcid;
            // The language is pushed down the whole chain so every fallback reader formats display
            // text in the same language as the head.
            if (NextReader != null) {
                NextReader.SetLCID(lcid);
            }
        }

        /// <summary>
        /// 设置层级
        /// </summary>
        /// <param name="level"></param>
        public virtual void SetLevel(int level) {
            this.Level = level;
            // The level is propagated for the same reason; property readers use it to stop nested
            // resolution below the top level.
            if (NextReader != null) {
                NextReader.SetLevel(level);
            }
        }

        /// <summary>
        /// 解析值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public virtual bool TryGetValue(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            // Only the first reader whose IsValid accepts the field answers. A later reader is
            // never tried even when the accepting reader returns false.
            if (IsValid(warnRowData, wsField)) {
                return TryGet(warnRowData, wsField, out val);
            }
            else if (NextReader != null)
                return NextReader.TryGetValue(warnRowData, wsField, out val);
            // Reached only at the end of the chain, when no reader accepted the field.
            val = null;
            return false;
        }

        /// <summary>
        /// 解析值(显示值)
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public virtual bool TryGetDisplayValue(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            // Follows the same first-match rule as TryGetValue, but the accepting reader's
            // TryGetDisplay produces the text instead of the raw value.
            if (IsValid(warnRowData, wsField))
            {
                return TryGetDisplay(warnRowData, wsField, out val);
            }
            else if (NextReader != null)
                return NextReader.TryGetDisplayValue(warnRowData, wsField, out val);
            val = null;
            return false;
        }

        /// <summary>
        /// 解析值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected virtual bool TryGet(WarnRowData warnRowData, WarnVariableField wsField, out object val) {
            // The default raw value is the column named by SelectFieldName. A missing column
            // reports failure rather than throwing.
            var name = wsField.SelectFieldName;
            if (warnRowData.IsExistsField(name))
            {
                val = warnRowData[name];
                return true;
            }
            val = null;
            return false;
        }

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public object GetValue(WarnRowData warnRowData, WarnVariableField wsField) {
            object val = null;
            if (TryGetValue(warnRowData,wsField,out val))
            {
                return val;
            }
            // On failure the boxed value false is returned, not null, so callers cannot tell a
            // failed read from a stored false.
            return false;
        }

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="wsField"></param>
        /// <returns></returns>
        public object GetDisplayValue(WarnRowData warnRowData, WarnVariableField wsField) {
            object val = null;
            if (TryGetDisplayValue(warnRowData, wsField, out val))
            {
                return val;
            }
            // Same convention: a failed display read yields false, not null or an empty string.
            return false;
        }
    }
}
