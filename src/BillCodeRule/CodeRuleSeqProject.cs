/*
 * Turns an ordered set of code-rule rows into the parts of a generated document code, where each
 * row is fixed text, a value read from a field of the current entity, or the running-number slot.
 * The constructor walks the rows once. It fills NumberValue (the full code with separators),
 * FlowCodeByValue (only the rows that control the sequence) and FlowNoExpression (those values in
 * parentheses), with PlaceHolder marking the running number, and it records matched fields in
 * CodeByFields and CodeEleFields. Each per-type getter writes into a shared result dictionary and
 * applies one cut-or-pad rule to FLENGTH. The IsSameByValue overloads later rebuild the
 * controlling part from other data and compare it with the stored FlowCodeByValue.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Util;
using Kingdee.BOS;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Collections.Concurrent;
using System;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.BillCodeRule
{
    /// <summary>
    /// State built by the constructor is read by later calls: both IsSameByValue overloads compare
    /// against FlowCodeByValue and append PlaceHolder, and GetGenNoLen and the DataRow overload
    /// walk CodeRuleEntrys again. Nothing here resets the instance, so the two field lists only
    /// grow with each getter call made with addField true.
    /// </summary>
    public class CodeRuleSeqProject
    {
        /// <summary>
        /// Flag value compared as text against the FCODEONLYBY, FCodeElement, FCODEELEMENT and
        /// FISCONSTLEN columns; any other text in those columns counts as the flag being unset.
        /// </summary>
        public const string CheckString = "1";
        public const string CurVersion = "A";

        public const string VersionA = "A";
        public const string OriginalVersion = "";
        #region Field
        // 编码规则ID
        private string _ruleID;
        // 流水分隔符
        private char _flowAddChar;
        // 流水组件ID
        private string _flowEntryID;
        // 流水长度
        private short _flowLen;
        // 种子
        private decimal _flowSeed;
        // 增量
        private decimal _flowIncrement;
        // 添加方式
        private short _flowAddStyle;
        // 流水组件重组后的值
        private string _flowCodeByValue = "";
        // 截取方式
        private short _flowCutStyle;
        // 占位符
        private string _placeHolder = "{{{{{0}}}";
        // 当前动态表达式
        private string _flowNoExpression;
        // 流水号最大字符串
        private Dictionary<string, int> _dicMaxNum = new Dictionary<string, int>();

        // 控件编码由基础资料字段属性组成 2010/07/29,当编码由基础资料字段属性组成时,该属性保存的是相关字段对象
        [Obsolete]
        public BaseDataField CodeByBaseDataField;

        // 编码受控表头组件
        private List<Field> _codeByFields = new List<Field>();

        // 编码要素组件 编码受控及编码要素组件
        private List<Field> _codeEleFields = new List<Field>();

        #endregion

        #region Prop

        /// <summary>
        /// 编码规则ID
        /// </summary>
        public string RuleID
        {
            get { return _ruleID; }
            set { _ruleID = value; }
        }

        /// <summary>
        /// 编码规则
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 固定长度
        /// </summary>
        public bool IsConstLen { get; set; }

        /// <summary>
        /// 七、分隔符
        /// </summary>
        public char FlowAddChar
        {
            get { return _flowAddChar; }
            set { _flowAddChar = value; }
        }

        /// <summary>
        /// 一、组件ID
        /// </summary>
        public string FlowEntryID
        {
            get { return _flowEntryID; }
            set { _flowEntryID = value; }
        }

        /// <summary>
        /// 二、长度
        /// </summary>
        public short FlowLen
        {
            get { return _flowLen; }
            set { _flowLen = value; }
        }

        /// <summary>
        /// 八、种子
        /// </summary>
        public decimal FlowSeed
        {
            get { return _flowSeed; }
            set { _flowSeed = value; }
        }

        /// <summary>
        /// 九、增量
        /// </summary>
        public decimal FlowIncrement
        {
            get { return _flowIncrement; }
            set { _flowIncrement = value; }
        }

        /// <summary>
        /// 五、添加方式
        /// </summary>
        public short FlowAddStyle
        {
            get { return _flowAddStyle; }
            set { _flowAddStyle = value; }
        }

        /// <summary>
        /// 六、生成编码值
        /// </summary>
        public string FlowCodeByValue
        {
            get { return _flowCodeByValue; }
            set { _flowCodeByValue = value; }
        }

        /// <summary>
        /// 位截取方式
        /// </summary>
        public short FlowCutStyle
        {
            get { return _flowCutStyle; }
            set { _flowCutStyle = value; }
        }

        /// <summary>
        /// 占位符
        /// </summary>
        public string PlaceHolder
        {
            // Both expression builders set this back to the same literal as the field initializer
            // whenever they meet a Flow row, so a value assigned before construction is replaced;
            // IsSameByValue appends whatever it holds at call time.
            get { return _placeHolder; }
            set { _placeHolder = value; }
        }

        /// <summary>
        /// 当前动态表达式
        /// </summary>
        public string FlowNoExpression
        {
            get { return _flowNoExpression; }
            set { _flowNoExpression = value; }
        }

        /// <summary>
        /// 流水号最大字符串
        /// </summary>
        public Dictionary<string, int> DicMaxNum
        {
            get { return _dicMaxNum; }
            set { _dicMaxNum = value; }
        }

        /// <summary>
        /// 返回编码（数据库取号时使用）
        /// </summary>
        public string NumberValue { get; set; }

        /// <summary>
        /// 上下文
        /// </summary>
        public Context Context { get; set; }

        /// <summary>
        /// 元数据
        /// </summary>
        public BusinessInfo Businessinfo { get; set; }

        /// <summary>
        /// 编码规则详细信息
        /// </summary>
        public DataRow[] CodeRuleEntrys { get; private set; }

        /// <summary>
        /// 编码规则提供的附加信息
        /// </summary>
        public string SpecificKey { get; internal set; }

        /// <summary>
        /// 编码要素 编码受控及编码要素 2018/05/26
        /// </summary>
        public List<Field> CodeByFields
        {
            // CodeByFields receives the fields of rows whose role is Flow or Both, and
            // CodeEleFields those whose role is Element or Both, through AddFieldToCollection; the
            // same field can be added more than once, because nothing checks for duplicates.
            get { return this._codeByFields; }
            private set { this._codeByFields = value; }
        }

        /// <summary>
        /// 编码要素 编码受控及编码要素 2018/05/26
        /// </summary>
        public List<Field> CodeEleFields
        {
            get { return this._codeEleFields; }
            private set { this._codeEleFields = value; }
        }

        /// <summary>
        /// 编码单据体数据
        /// </summary>
        public string CodebyData { get; set; }

        /// <summary>
        /// 当前数据对象
        /// </summary>
        public DynamicObject CurDataObject { get; set; }

        /// <summary>
        /// 是否允许编号重复
        /// </summary>
        public bool AllowReapeatBillNo { get; set; }

        #endregion

        /// <summary>
        /// 原始构造函数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="bInfo"></param>
        /// <param name="dataEntity"></param>
        /// <param name="codeRuleEntrys"></param>
        public CodeRuleSeqProject(Context ctx, BusinessInfo bInfo, DynamicObject dataEntity, DataRow[] codeRuleEntrys)
        {
            // Context, Businessinfo and CurDataObject are set before any builder runs, because the
            // field getters read Businessinfo and GetLookupFieldValue passes Context to the
            // loaders. codeRuleEntrys must hold at least one row, since both builders read
            // rule-wide columns from row 0.
            Context = ctx;
            // 若取到的元数据为空，则取固定信息
            Businessinfo = bInfo;
            // Kept for GetGenNoLen and the DataRow overload of IsSameByValue, which walk the same
            // rows after construction.
            CodeRuleEntrys = codeRuleEntrys;
            CurDataObject = dataEntity;
            // Starts false on every construction; only the dynamic builder can switch it on,
            // through AllowRepeatNo, while the fixed builder never consults it.
            AllowReapeatBillNo = false;
            // 首先取固定值生成编码
            if (Businessinfo == null)
            {
                // 生成默认表达式
                GenerateFixExpression(codeRuleEntrys);
            }
            else
            {
                // With metadata available, every row type is resolved against dataEntity. Without
                // metadata, only fixed-text and running-number rows can be built, so rows based on
                // field values are left out of all three strings.
                GenerateDynamicExpression(dataEntity, codeRuleEntrys);
            }
        }

        /// <summary>
        /// 当前编码规则是不是和FlowCodeByValue一致
        /// </summary>
        /// <returns></returns>
        public bool IsSameByValue(DynamicObject dataEntity, DataRow[] codeRuleEntrys)
        {
            // Rebuilds only the sequence-controlling part of the code for dataEntity and compares
            // it with the FlowCodeByValue built at construction, using ordinal, case-sensitive
            // equality. The getters run with addField false, so repeated checks do not grow
            // CodeByFields or CodeEleFields. Fixed-text rows add nothing here, which matches
            // construction, where GetFixTextValue leaves FlowCodeByValue empty.
            var flowCodeByValue = new StringBuilder();

            var fieldResult = new Dictionary<string, object>();
            foreach (var dr in codeRuleEntrys)
            {
                var fieldType = Convert.ToInt32(dr["FPROJECTTYPE"]);
                // Cleared for every row because the same dictionary is reused across rows, and
                // GetComboFieldValue returns early without touching it when the row has no field
                // key or the entity is null. Without this reset, the previous row's value would be
                // appended a second time.
                fieldResult["FlowCodeByValue"] = string.Empty;
                switch ((CodeRuleProjectType)fieldType)
                {
                    case CodeRuleProjectType.Number:
                        GetNumberValue(dataEntity, dr, ref fieldResult, false);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        break;
                    case CodeRuleProjectType.LongText:
                    case CodeRuleProjectType.Text2:
                        GetTextFieldValue(dataEntity, dr, ref fieldResult, false);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        break;
                    case CodeRuleProjectType.Date:
                        GetDateFieldValue(dataEntity, dr, ref fieldResult, false);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        break;
                    case CodeRuleProjectType.Base:
                        GetLookupFieldValue(dataEntity, dr, ref fieldResult, false);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        break;
                    case CodeRuleProjectType.Combo:
                        GetComboFieldValue(dataEntity, dr, ref fieldResult, false);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        break;
                    case CodeRuleProjectType.Flow:
                        // The running-number slot contributes the current PlaceHolder text, the
                        // same marker the constructor inserted. Two entities therefore match
                        // exactly when every controlling field value matches, whatever number each
                        // one would receive.
                        flowCodeByValue.Append(PlaceHolder);
                        break;
                    default:
                        // 其他不参与编码，如附件字段，视为同一编码
                        break;
                }
            }
            // For example, with a date row marked Flow (format yyyyMMdd) followed by a Flow row,
            // the stored value is the eight date digits followed by the placeholder. An entity
            // with a different date yields different digits, and the method returns false.
            return flowCodeByValue.ToString().Equals(FlowCodeByValue);
        }

        /// <summary>
        /// 判断是否允许编号重复
        /// </summary>
        /// <param name="dr"></param>
        public void AllowRepeatNo(DataRow dr)
        {
            // Sets AllowReapeatBillNo to true when the row controls the sequence (FCODEONLYBY is
            // "1") but is not a code element (FCodeElement is not "1"). The value of such a row
            // goes into FlowCodeByValue but not into NumberValue. The method never sets the flag
            // back to false.
            var onlyBy = dr["FCODEONLYBY"].ToString();
            if (onlyBy.Equals(CheckString))
            {
                var isCodebyFld = dr["FCodeElement"].ToString();
                if (!isCodebyFld.Equals(CheckString))
                {
                    AllowReapeatBillNo = true;
                }
            }
        }

        /// <summary>
        /// 获取动态编码变化的值
        /// </summary>
        /// <param name="fieldType"></param>
        /// <param name="dr"></param>
        /// <param name="dataEntity"></param>
        /// <returns></returns>
        public string GetDynamicCodebyVal(CodeRuleProjectType fieldType, DataRow dr, DynamicObject dataEntity)
        {
            // Returns only the code-element text for one row, which is the value the constructor
            // would put into NumberValue for it. Rows that only control the sequence give an empty
            // string. Fixed text, Flow and any other type return null. The getters run with
            // addField at its default true, so each call appends the row's field to CodeByFields
            // or CodeEleFields again.
            string tempValue = null;
            var dicFieldResult = new Dictionary<string, object>();
            // Preset so that the ToString calls below always find the key, including when
            // GetComboFieldValue returns before writing anything.
            dicFieldResult["NumberValue"] = string.Empty;
            switch (fieldType)
            {
                case CodeRuleProjectType.Number:
                    GetNumberValue(dataEntity, dr, ref dicFieldResult);
                    tempValue = dicFieldResult["NumberValue"].ToString();
                    break;
                case CodeRuleProjectType.Date:
                    GetDateFieldValue(dataEntity, dr, ref dicFieldResult);
                    tempValue = dicFieldResult["NumberValue"].ToString();
                    break;
                case CodeRuleProjectType.LongText:
                case CodeRuleProjectType.Text2:
                    GetTextFieldValue(dataEntity, dr, ref dicFieldResult);
                    tempValue = dicFieldResult["NumberValue"].ToString();
                    break;
                case CodeRuleProjectType.Base:
                    GetLookupFieldValue(dataEntity, dr, ref dicFieldResult);
                    tempValue = dicFieldResult["NumberValue"].ToString();
                    break;
                case CodeRuleProjectType.Combo:
                    GetComboFieldValue(dataEntity, dr, ref dicFieldResult);
                    tempValue = dicFieldResult["NumberValue"].ToString();
                    break;
                default:
                    break;
            }
            return tempValue;
        }

        /// <summary>
        /// 生成动态编码表达式，并获得附加信息
        /// </summary>
        /// <param name="dataEntity"></param>
        /// <param name="codeRuleEntrys"></param>
        public void GenerateDynamicExpression(DynamicObject dataEntity, DataRow[] codeRuleEntrys)
        {
            // 组件ID、分隔符、流水分隔符赋值
            RuleID = codeRuleEntrys[0]["FRULEID"].ToString();
            // Rule-wide values come from row 0 only; an empty array throws
            // IndexOutOfRangeException at the line above. RuleID is overwritten later by the
            // FRULEID of any Flow row.
            Version = codeRuleEntrys[0]["FVersion"].ToString();

            // IsConstLen and SpecificKey keep their previous values when the column holds DBNull.
            if (!(codeRuleEntrys[0]["FISCONSTLEN"] is DBNull) && codeRuleEntrys[0]["FISCONSTLEN"] != null)
            {
                IsConstLen = codeRuleEntrys[0]["FISCONSTLEN"].ToString() == CheckString;
            }
            if (!(codeRuleEntrys[0]["FSPECIFICKEY"] is DBNull) && codeRuleEntrys[0]["FSPECIFICKEY"] != null)
            {
                SpecificKey = codeRuleEntrys[0]["FSPECIFICKEY"].ToString();
            }

            // The three builders grow in step, row by row: numberValue becomes NumberValue,
            // flowCodeByValue becomes FlowCodeByValue and NoExpression becomes FlowNoExpression.
            var NoExpression = new StringBuilder();
            var numberValue = new StringBuilder();
            var flowCodeByValue = new StringBuilder();
            DataRow dr;
            Dictionary<string, object> fieldResult;
            char withChar;
            int fieldType;
            int length;
            for (var i = 0; i < codeRuleEntrys.Length; i++)
            {
                dr = codeRuleEntrys[i];
                // Once any row has allowed repeated numbers, the later rows are not examined.
                if (!AllowReapeatBillNo)
                {
                    AllowRepeatNo(dr);
                }
                // This is the separator written after this row's output; a blank FSEPERATOR
                // becomes '\0', which means none. Convert.ToChar needs exactly one character, so
                // an FSEPERATOR of two or more characters throws FormatException.
                withChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FSEPERATOR"].ToString())
                    ? '\0'
                    : Convert.ToChar(dr["FSEPERATOR"]);
                fieldType = Convert.ToInt32(dr["FPROJECTTYPE"]);
                // length starts as the configured FLENGTH and decides, after the switch, whether
                // the separator is written. Number, text, base and combo rows replace it with the
                // length of their generated element text.
                length = dr["FLENGTH"] is DBNull ? 0 : Convert.ToInt32(dr["FLENGTH"]);
                // Each row gets a fresh dictionary with all three keys preset to empty. A getter
                // that returns early therefore contributes empty strings, and a value from the
                // previous row is never reused.
                fieldResult = new Dictionary<string, object>();
                fieldResult["NumberValue"] = string.Empty;
                fieldResult["FlowCodeByValue"] = string.Empty;
                fieldResult["FlowCodeExpression"] = string.Empty;
                switch ((CodeRuleProjectType)fieldType)
                {
                    // 固定文本
                    case CodeRuleProjectType.Text:
                        // Fixed text goes into NumberValue only. GetFixTextValue clears
                        // FlowCodeByValue and never writes FlowCodeExpression, which keeps its
                        // preset empty value.
                        GetFixTextValue(dr, ref fieldResult);
                        numberValue.Append(fieldResult["NumberValue"]);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        NoExpression.Append(fieldResult["FlowCodeExpression"]);
                        break;
                    // 数字
                    case CodeRuleProjectType.Number:
                        GetNumberValue(dataEntity, dr, ref fieldResult, true);
                        numberValue.Append(fieldResult["NumberValue"]);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        NoExpression.Append(fieldResult["FlowCodeExpression"]);
                        // Replacing length with the generated text length means the separator is
                        // skipped when the field produced no element text, for example on a row
                        // that only controls the sequence.
                        length = fieldResult["NumberValue"].ToString().Length;
                        break;
                    // 日期
                    case CodeRuleProjectType.Date:
                        // Date rows keep the configured FLENGTH. With FLENGTH 0, no separator
                        // follows even when a date is written. With FLENGTH 8, the separator
                        // follows even when nothing was written.
                        GetDateFieldValue(dataEntity, dr, ref fieldResult, true);
                        numberValue.Append(fieldResult["NumberValue"]);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        NoExpression.Append(fieldResult["FlowCodeExpression"]);
                        break;
                    // 长文本
                    case CodeRuleProjectType.LongText:
                    case CodeRuleProjectType.Text2:
                        GetTextFieldValue(dataEntity, dr, ref fieldResult, true);
                        numberValue.Append(fieldResult["NumberValue"]);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        NoExpression.Append(fieldResult["FlowCodeExpression"]);
                        length = fieldResult["NumberValue"].ToString().Length;
                        break;
                    // 基础资料
                    case CodeRuleProjectType.Base:
                        GetLookupFieldValue(dataEntity, dr, ref fieldResult, true);
                        numberValue.Append(fieldResult["NumberValue"]);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        NoExpression.Append(fieldResult["FlowCodeExpression"]);
                        length = fieldResult["NumberValue"].ToString().Length;
                        break;
                    // 枚举
                    case CodeRuleProjectType.Combo:
                        GetComboFieldValue(dataEntity, dr, ref fieldResult, true);
                        numberValue.Append(fieldResult["NumberValue"]);
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"]);
                        NoExpression.Append(fieldResult["FlowCodeExpression"]);
                        length = fieldResult["NumberValue"].ToString().Length;
                        break;
                    // 流水
                    case CodeRuleProjectType.Flow:
                        // Only one running-number slot is tracked. With several Flow rows, the
                        // settings of the last one win, while each row still inserts its own
                        // placeholder.
                        RuleID = dr["FRULEID"].ToString();
                        FlowEntryID = dr["FENTRYID"].ToString();
                        // A blank FADDCHAR means no padding character, stored as '\0'.
                        FlowAddChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FADDCHAR"])
                            ? '\0'
                            : Convert.ToChar(dr["FADDCHAR"]);
                        // These Flow settings are only stored on the instance. The strings built
                        // below carry PlaceHolder instead of a number, so FlowLen, FlowSeed,
                        // FlowIncrement, FlowAddStyle and FlowCutStyle do not change them.
                        FlowLen = ObjectUtils.IsNullOrEmpty(dr["FLENGTH"]) ? (short)0 : Convert.ToInt16(dr["FLENGTH"]);
                        FlowSeed = ObjectUtils.IsNullOrEmpty(dr["FSEED"]) ? 0 : Convert.ToDecimal(dr["FSEED"]);
                        FlowIncrement = ObjectUtils.IsNullOrEmpty(dr["FINCREMENT"])
                            ? 0
                            : Convert.ToDecimal(dr["FINCREMENT"]);
                        FlowAddStyle = ObjectUtils.IsNullOrEmpty(dr["FADDSTYLE"])
                            ? (short)0
                            : Convert.ToInt16(dr["FADDSTYLE"]);
                        FlowCutStyle = ObjectUtils.IsNullOrEmpty(dr["FCUTSTYLE"])
                            ? (short)0
                            : Convert.ToInt16(dr["FCUTSTYLE"]);
                        // Resetting PlaceHolder to the same literal as the field initializer means
                        // the marker inserted into all three strings is that literal, even if the
                        // property was changed earlier.
                        PlaceHolder = "{{{{{0}}}";
                        numberValue.Append(PlaceHolder);
                        flowCodeByValue.Append(PlaceHolder);
                        NoExpression.Append(PlaceHolder);
                        break;
                    default:
                        //不包含其他字段类型：其他、长整型、图片、附件。
                        break;
                }
                // Worked example: a fixed-text row "AB" with FLENGTH 2 and separator "-", followed
                // by a Flow row, gives NumberValue "AB-" followed by the placeholder.
                // FlowCodeByValue and FlowNoExpression hold only the placeholder, because fixed
                // text is not sequence-controlling.
                if (withChar != '\0' && length > 0)
                {
                    numberValue.Append(withChar);
                }
            }
            // The three properties are assigned only after the loop, so if a row throws part-way
            // they keep their earlier values.
            FlowCodeByValue = flowCodeByValue.ToString();
            FlowNoExpression = NoExpression.ToString();
            NumberValue = numberValue.ToString();
        }

        /// <summary>
        /// 生成固定编码表达式
        /// </summary>
        /// <param name="codeRuleEntrys"></param>
        public void GenerateFixExpression(DataRow[] codeRuleEntrys)
        {
            // Used when no metadata is available. Only fixed-text and running-number rows produce
            // output; every other row is skipped, and AllowRepeatNo is never consulted. Row 0 must
            // exist, as in the dynamic path.
            RuleID = codeRuleEntrys[0]["FRULEID"].ToString();
            Version = codeRuleEntrys[0]["FVERSION"].ToString();

            if (!(codeRuleEntrys[0]["FISCONSTLEN"] is DBNull) && codeRuleEntrys[0]["FISCONSTLEN"] != null)
            {
                IsConstLen = codeRuleEntrys[0]["FISCONSTLEN"].ToString() == CheckString;
            }
            if (!(codeRuleEntrys[0]["FSPECIFICKEY"] is DBNull) && codeRuleEntrys[0]["FSPECIFICKEY"] != null)
            {
                SpecificKey = codeRuleEntrys[0]["FSPECIFICKEY"].ToString();
            }

            var NoExpression = new StringBuilder();
            var numberValue = new StringBuilder();
            var flowCodeByValue = new StringBuilder();
            DataRow dr;
            Dictionary<string, object> fieldResult;
            char withChar;
            int fieldType;
            int length;
            for (var i = 0; i < codeRuleEntrys.Length; i++)
            {
                dr = codeRuleEntrys[i];
                withChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FSEPERATOR"].ToString())
                    ? '\0'
                    : Convert.ToChar(dr["FSEPERATOR"]);
                fieldType = Convert.ToInt32(dr["FPROJECTTYPE"]);
                length = dr["FLENGTH"] is DBNull ? 0 : Convert.ToInt32(dr["FLENGTH"]);
                fieldResult = new Dictionary<string, object>();
                fieldResult["NumberValue"] = string.Empty;
                fieldResult["FlowCodeByValue"] = string.Empty;
                fieldResult["FlowCodeExpression"] = string.Empty;
                switch ((CodeRuleProjectType)fieldType)
                {
                    // 固定文本
                    case CodeRuleProjectType.Text:
                        GetFixTextValue(dr, ref fieldResult);
                        numberValue.Append(fieldResult["NumberValue"].ToString());
                        flowCodeByValue.Append(fieldResult["FlowCodeByValue"].ToString());
                        NoExpression.Append(fieldResult["FlowCodeExpression"].ToString());
                        // Unlike the dynamic path, the separator after fixed text depends on the
                        // generated text length. A row with FLENGTH 0 and non-empty text therefore
                        // still gets its separator here.
                        length = fieldResult["NumberValue"].ToString().Length;
                        break;
                    // 流水
                    case CodeRuleProjectType.Flow:
                        RuleID = dr["FRULEID"].ToString();
                        FlowEntryID = dr["FENTRYID"].ToString();
                        FlowAddChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FADDCHAR"])
                            ? '\0'
                            : Convert.ToChar(dr["FADDCHAR"]);
                        FlowLen = ObjectUtils.IsNullOrEmpty(dr["FLENGTH"]) ? (short)0 : Convert.ToInt16(dr["FLENGTH"]);
                        FlowSeed = ObjectUtils.IsNullOrEmpty(dr["FSEED"]) ? 0 : Convert.ToDecimal(dr["FSEED"]);
                        FlowIncrement = ObjectUtils.IsNullOrEmpty(dr["FINCREMENT"])
                            ? 0
                            : Convert.ToDecimal(dr["FINCREMENT"]);
                        FlowAddStyle = ObjectUtils.IsNullOrEmpty(dr["FADDSTYLE"])
                            ? (short)0
                            : Convert.ToInt16(dr["FADDSTYLE"]);
                        FlowCutStyle = ObjectUtils.IsNullOrEmpty(dr["FCUTSTYLE"])
                            ? (short)0
                            : Convert.ToInt16(dr["FCUTSTYLE"]);
                        PlaceHolder = "{{{{{0}}}";
                        numberValue.Append(PlaceHolder);
                        flowCodeByValue.Append(PlaceHolder);
                        NoExpression.Append(PlaceHolder);
                        break;
                    default:
                        break;
                }
                if (withChar != '\0' && length > 0)
                {
                    numberValue.Append(withChar);
                }
            }
            FlowCodeByValue = flowCodeByValue.ToString();
            FlowNoExpression = NoExpression.ToString();
            NumberValue = numberValue.ToString();
        }
        #region 取固定长度

        /// <summary>
        /// 取编码数据
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="fieldResult"></param>
        internal void GetFixTextValue(DataRow dr, ref Dictionary<string, object> fieldResult)
        {
            // Produces the fixed text adjusted to FLENGTH and stores it under NumberValue only.
            // FLENGTH 0 keeps the text whole. A smaller FLENGTH cuts it: FCUTSTYLE 1 keeps the
            // left end and any other style keeps the right end. A larger FLENGTH pads with
            // FADDCHAR, before the text for FADDSTYLE 0 and after it for 1; other styles or a
            // blank FADDCHAR leave it short.
            fieldResult["NumberValue"] = string.Empty;
            fieldResult["FlowCodeByValue"] = string.Empty;
            string tempValue = "";
            // A null row leaves both keys empty. FlowCodeExpression is never written in either
            // case, so callers preset it.
            if (dr == null)
                return;
            // 一、分隔符赋值
            char withChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FADDCHAR"].ToString())
                ? '\0'
                : Convert.ToChar(dr["FADDCHAR"]);
            // 二、添加方式
            short addStyle = dr["FADDSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FADDSTYLE"]);
            // 三、长度赋值
            short length = dr["FLENGTH"] is DBNull ? (short)0 : Convert.ToInt16(dr["FLENGTH"]);
            // 四、文字
            string textValue = (dr["FPROJECTVALUE"] is DBNull ? "" : dr["FPROJECTVALUE"].ToString());
            // 五、截取方式
            short cutStyle = dr["FCUTSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FCUTSTYLE"]);
            // 无需进行截取
            if (length == 0)
            {
                // FLENGTH 0 applies no length rule: the text is used as configured, even when it
                // is empty.
                tempValue = textValue;
            }
            else if (length <= textValue.Length)
            {
                // 截取编码，1取左
                if (cutStyle == 1)
                {
                    // For example, text "ABCDE" with FLENGTH 3 gives "ABC" for cut style 1 and
                    // "CDE" for any other style.
                    tempValue = textValue.Substring(0, length);
                }
                else
                {
                    tempValue = textValue.Substring(textValue.Length - length, length);
                }
            }
            else
            {
                if (withChar != '\0' && addStyle == 0)
                {
                    // For example, text "7" with FLENGTH 4 and FADDCHAR '0' gives "0007" for style
                    // 0 and "7000" for style 1.
                    tempValue += new string(withChar, (length - textValue.Length));
                }
                // 补足编码
                tempValue += textValue;
                if (withChar != '\0' && addStyle == 1)
                {
                    tempValue += new string(withChar, (length - textValue.Length));
                }
            }
            fieldResult["NumberValue"] = tempValue;
        }

        #endregion

        #region 取动态长度

        /// <summary>
        /// 取字段数据
        /// </summary>
        /// <param name="field"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private object GetFieldValue(Field field, DynamicObject data)
        {
            // Looks for the field's property on the object itself first, then in the entry
            // collection named by the field's entity, using only the first entry row. Returns null
            // when neither is present or the collection is empty, so values on later entry rows
            // never contribute.
            if (data.DynamicObjectType.Properties.Contains(field.PropertyName))
            {
                return data[field.PropertyName];
            }
            if (data.DynamicObjectType.Properties.Contains(field.Entity.EntryName))
            {
                var entity = data[field.Entity.EntryName] as DynamicObjectCollection;
                if (entity == null || entity.Count == 0)
                {
                    return null;
                }
                // The recursion goes into the first row, whose own type is checked the same way.
                return GetFieldValue(field, entity[0]);
            }
            return null;
        }

        #region 长度为9的编码数字

        /// <summary>
        /// 获取编码数字
        /// </summary>
        /// <returns></returns>
        private void GetNumberValue(DynamicObject dataObject,
            DataRow dr,
            ref Dictionary<string, object> fieldResult,
            bool addField = true)
        {
            // All three result keys are cleared first, so every early return leaves empty strings.
            fieldResult["NumberValue"] = string.Empty;
            fieldResult["FlowCodeByValue"] = string.Empty;
            fieldResult["FlowCodeExpression"] = string.Empty;
            string fieldKey = (dr["FPROJECTID"] is DBNull ? "" : dr["FPROJECTID"].ToString());
            if (string.IsNullOrWhiteSpace(fieldKey))
            {
                return;
            }
            // Matched by Key over all fields of the form. Because of the as-cast, a field with
            // this key that is not a DecimalField is handled exactly like an unknown key.
            DecimalField tField =
                this.Businessinfo.GetFieldList().Find(p => p.Key == fieldKey) as DecimalField;
            // Registration happens before the null-entity check, so a call with a null entity
            // still fills the field lists and leaves all three values empty.
            var codebyType = GetCodeByType(dr);
            if (addField)
            {
                AddFieldToCollection(codebyType, tField);
            }
            if (dataObject == null)
                return;
            // 四、生成值的长度
            short parLen = dr["FLENGTH"] is DBNull ? (short)0 : Convert.ToInt16(dr["FLENGTH"]);
            // 如果未从Entity中的条目中取到值，则用固定字符、固定长度代替；
            if (tField == null)
            {
                //一、首先判断固定字符是否为空
                char reChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FRECHAR"].ToString())
                    ? '\0'
                    : Convert.ToChar(dr["FRECHAR"]);
                // 若固定长度不为空
                if (reChar != '\0')
                {
                    // Fallback when no DecimalField matched: FRECHAR repeated FLENGTH times stands
                    // in for the value. For Element or Both it goes into NumberValue only and the
                    // method returns, so a Both row gets no FlowCodeByValue. For Flow it goes into
                    // FlowCodeByValue without a parenthesized expression. For example, '#' with
                    // FLENGTH 3 gives "###".
                    if (codebyType == CodeRuleCodeBy.Element
                        ||
                        codebyType == CodeRuleCodeBy.Both)
                    {
                        // 追加值
                        fieldResult["NumberValue"] = new string(reChar, parLen);
                        return;
                    }
                }
                //二、若该字段非编号受控，则进行添加
                if (reChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Flow ||
                        codebyType == CodeRuleCodeBy.Both)
                    {
                        // 追加值
                        fieldResult["FlowCodeByValue"] = new string(reChar, parLen);
                    }
                }
                return;
            }
            var numberValue = new StringBuilder();
            // The value comes from the header or from the first entry row, through GetFieldValue.
            var tData = GetFieldValue(tField, dataObject);
            string tempValue = "";
            // 将数据转换为数字类型
            decimal tempData;
            //二、编码受控字段，取编码受控字段
            // 分隔符 
            var withChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FADDCHAR"].ToString()) ? '\0' : Convert.ToChar(dr["FADDCHAR"]);
            // 三、添加方式
            var addStyle = dr["FADDSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FADDSTYLE"]);
            // 五.截取方式
            var cutStyle = dr["FCUTSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FCUTSTYLE"]);
            // 数字格式
            string format = dr["FFORMAT"].ToString();
            // Decimal.TryParse leaves tempData at 0 when the text does not parse, so unparsable
            // text is formatted as zero.
            if (tData != null && !string.IsNullOrEmpty(tData.ToString()))
            {
                Decimal.TryParse(tData.ToString(), out tempData);
                // 按格式输出
                if (format.Length > 0)
                {
                    // FFORMAT "-1" prints up to ten decimals without trailing zeros, so 12.50
                    // becomes "12.5". Any other non-empty value is treated as a fixed-point digit
                    // count, so "2" turns 3.5 into "3.50". An empty FFORMAT uses
                    // decimal.ToString(), which keeps the stored scale. All three use the current
                    // culture.
                    var tempFormat = format == "-1" ? "#0.##########" : ("F" + format);

                    tempValue = tempData.ToString(tempFormat);
                }
                else
                {
                    tempValue = tempData.ToString();
                }
                // 取整个数字值
                if (parLen == 0)
                    numberValue.Append(tempValue);
                else if (parLen <= tempValue.Length)
                {
                    // 截取
                    if (cutStyle == 1)
                    {
                        // For example, "12345" with FLENGTH 3 keeps "123" for cut style 1 and
                        // "345" otherwise.
                        numberValue.Append(tempValue.Substring(0, parLen));
                    }
                    else
                    {
                        numberValue.Append(tempValue.Substring(tempValue.Length - parLen,
                            parLen));
                    }
                }
                else
                {
                    // Shorter values are padded to FLENGTH with FADDCHAR, on the left for style 0
                    // and on the right for style 1. For example, "42" with FLENGTH 5 and '0' gives
                    // "00042".
                    if (withChar != '\0' && addStyle == 0)
                    {
                        numberValue.Append(new string(withChar, (parLen - tempValue.Length)));
                    }
                    // 补足编码
                    numberValue.Append(tempValue);
                    if (withChar != '\0' && addStyle == 1)
                    {
                        numberValue.Append(new string(withChar, (parLen - tempValue.Length)));
                    }
                }
            }
            // 为空时处理
            else
            {
                // An empty value is filled entirely with FLENGTH copies of FADDCHAR, but only for
                // Element or Both. A Flow-only row stays empty, and with a blank FADDCHAR every
                // role stays empty.
                if (withChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Element ||
                        codebyType == CodeRuleCodeBy.Both)
                    {
                        numberValue.Append(new string(withChar, parLen));
                    }
                }
            }
            // Results are routed by role. Flow and Both fill the sequence-controlling value and
            // its parenthesized form, Element and Both fill the visible code element, and None
            // leaves every key empty.
            if (codebyType == CodeRuleCodeBy.Flow || codebyType == CodeRuleCodeBy.Both)
            {
                fieldResult["FlowCodeByValue"] = numberValue.ToString();
                fieldResult["FlowCodeExpression"] = "(" + numberValue + ")";
            }
            if (codebyType == CodeRuleCodeBy.Element ||
                codebyType == CodeRuleCodeBy.Both)
            {
                fieldResult["NumberValue"] = numberValue.ToString();

            }
        }

        #endregion

        #region 长度为10的日期

        /// <summary>
        /// 字段类型为日期
        /// </summary>
        private void GetDateFieldValue(DynamicObject dataObject,
            DataRow dr,
            ref Dictionary<string, object> fieldResult,
            bool addField = true)
        {
            // Follows the same structure as GetNumberValue, but the field must be a DateTimeField.
            // The stored value is cast directly to DateTime, so a non-empty value of another type
            // throws InvalidCastException.
            fieldResult["NumberValue"] = string.Empty;
            fieldResult["FlowCodeByValue"] = string.Empty;
            fieldResult["FlowCodeExpression"] = string.Empty;
            string fieldKey = (dr["FPROJECTID"] is DBNull ? "" : dr["FPROJECTID"].ToString());
            if (string.IsNullOrWhiteSpace(fieldKey))
            {
                return;
            }

            DateTimeField tField =
                this.Businessinfo.GetFieldList().Find(p => p.Key == fieldKey) as DateTimeField;
            CodeRuleCodeBy codebyType = GetCodeByType(dr);
            if (addField)
            {
                AddFieldToCollection(codebyType, tField);
            }
            if (dataObject == null)
                return;
            // 四、生成值的长度
            short addLen = dr["FLENGTH"] is DBNull ? (short)0 : Convert.ToInt16(dr["FLENGTH"]);
            // 如果未从Entity中的条目中取到值，则用固定字符、固定长度代替；
            if (tField == null)
            {
                //一、首先判断固定字符是否为空
                char reChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FRECHAR"].ToString())
                    ? '\0'
                    : Convert.ToChar(dr["FRECHAR"]);
                // 若固定长度不为空
                if (reChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Element
                        ||
                        codebyType == CodeRuleCodeBy.Both)
                    {

                        // 追加值
                        fieldResult["NumberValue"] = new string(reChar, addLen);
                        return;
                    }
                }
                //二、若该字段非编号受控，则进行添加
                if (reChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Flow ||
                        codebyType == CodeRuleCodeBy.Both)
                    {
                        // 追加值
                        fieldResult["FlowCodeByValue"] = new string(reChar, addLen);
                    }
                }
                return;
            }
            var numberValue = new StringBuilder();
            var tData = GetFieldValue(tField, dataObject);
            string tempValue = "";
            DateTime tempDate;
            //二、编码受控字段，取编码受控字段
            // 分隔符 
            var withChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FADDCHAR"].ToString()) ? '\0' : Convert.ToChar(dr["FADDCHAR"]);
            // 三、添加方式
            var addStyle = dr["FADDSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FADDSTYLE"]);
            // 五.截取方式
            var cutStyle = dr["FCUTSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FCUTSTYLE"]);
            // 对日期进行特殊处理
            var format = dr["FFORMAT"].ToString();
            // A blank FFORMAT becomes year, month and day digits with no separators, so the
            // empty-format branch further down is never reached. Custom formats follow
            // DateTime.ToString under the current culture.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(format))
            {
                format = "yyyyMMdd";
            }
            // Empty date values skip formatting and go to the fill rule below.
            if (tData != null && !string.IsNullOrEmpty(tData.ToString()))
            {
                // 日期格式，使用自动根据用户输入的日期进行转化
                tempDate = (DateTime)tData;
                // 按格式输出
                if (format.Length > 0)
                {
                    tempValue = tempDate.ToString(format);
                }
                else
                {
                    tempValue = tempDate.ToString();
                }
                // 取整个数字值
                if (addLen == 0)
                    numberValue.Append(tempValue);
                else if (addLen <= tempValue.Length)
                {
                    // 截取
                    if (cutStyle == 1)
                    {
                        // For example, yyyyMMdd output with FLENGTH 6 keeps year and month for cut
                        // style 1, and otherwise keeps the last two year digits, the month and the
                        // day.
                        numberValue.Append(tempValue.Substring(0, addLen));
                    }
                    else
                    {
                        numberValue.Append(tempValue.Substring(tempValue.Length - addLen,
                            addLen));
                    }
                }
                else
                {
                    if (withChar != '\0' && addStyle == 0)
                    {
                        numberValue.Append(new string(withChar, (addLen - tempValue.Length)));
                    }
                    // 补足编码
                    numberValue.Append(tempValue);
                    if (withChar != '\0' && addStyle == 1)
                    {
                        numberValue.Append(new string(withChar, (addLen - tempValue.Length)));
                    }
                }
            }
            // 为空时处理
            else
            {
                // As for numbers, an empty date becomes FLENGTH copies of FADDCHAR only for
                // Element or Both roles.
                if (withChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Element ||
                        codebyType == CodeRuleCodeBy.Both)
                    {
                        numberValue.Append(new string(withChar, addLen));
                    }
                }
            }
            if (codebyType == CodeRuleCodeBy.Flow || codebyType == CodeRuleCodeBy.Both)
            {
                fieldResult["FlowCodeByValue"] = numberValue.ToString();
                fieldResult["FlowCodeExpression"] = "(" + numberValue + ")";
            }
            if (codebyType == CodeRuleCodeBy.Element ||
                codebyType == CodeRuleCodeBy.Both)
            {
                fieldResult["NumberValue"] = numberValue.ToString();

            }
        }
        #endregion

        #region 添加字段

        private void AddFieldToCollection(CodeRuleCodeBy codebyType, Field field)
        {
            // Null fields are ignored, so an unmatched key never reaches the lists. Both adds the
            // same field to both lists, and None adds it to neither.
            if (field == null)
            {
                return;
            }
            switch (codebyType)
            {
                case CodeRuleCodeBy.Both:
                    // 编码受控
                    this._codeByFields.Add(field);
                    this._codeEleFields.Add(field);
                    break;
                case CodeRuleCodeBy.Flow:
                    // 编码受控
                    this._codeByFields.Add(field);
                    break;
                case CodeRuleCodeBy.Element:
                    // 编码要素
                    this._codeEleFields.Add(field);
                    break;
                default:
                    break;
            }
        }

        private CodeRuleCodeBy GetCodeByType(DataRow dr)
        {
            // Maps the two flags on a row to a role. Both flags "1" gives Both, only FCodeOnlyBy
            // gives Flow, only FCodeElement gives Element, and neither gives None.
            var isOnlyby = dr["FCodeOnlyBy"].ToString().Equals(CheckString);
            var codeElement = dr["FCodeElement"].ToString().Equals(CheckString);
            if (isOnlyby)
            {
                if (codeElement)
                {
                    return CodeRuleCodeBy.Both;
                }
            }
            if (isOnlyby)
            {
                return CodeRuleCodeBy.Flow;
            }
            if (codeElement)
            {
                return CodeRuleCodeBy.Element;
            }
            return CodeRuleCodeBy.None;
        }

        #endregion

        #region 长度为20的长文本

        /// <summary>
        /// 获取长文本和基础资料的值
        /// </summary>
        /// <param name="dataObject">数据对象</param>
        /// <param name="dr">编码规则详细信息</param>
        /// <param name="fieldResult">编码值</param>
        /// <param name="addField">编码要素和编码受控是否添加到集合</param>
        private void GetTextFieldValue(DynamicObject dataObject,
            DataRow dr,
            ref Dictionary<string, object> fieldResult,
            bool addField = true)
        {
            // Handles long-text and second-text rows. Only NumberValue and FlowCodeByValue are
            // cleared here, so FlowCodeExpression keeps whatever the caller preset until a Flow or
            // Both result overwrites it.
            fieldResult["NumberValue"] = "";
            fieldResult["FlowCodeByValue"] = "";
            string fieldKey = (dr["FPROJECTID"] is DBNull ? "" : dr["FPROJECTID"].ToString());
            if (string.IsNullOrWhiteSpace(fieldKey))
            {
                return;
            }
            // Any field type is accepted here, unlike the number and date getters, which cast to a
            // specific field class.
            var tField = this.Businessinfo.GetFieldList().Find(p => p.Key == fieldKey);
            CodeRuleCodeBy codebyType = GetCodeByType(dr);
            if (addField)
            {
                AddFieldToCollection(codebyType, tField);
            }
            if (dataObject == null)
                return;
            // 四、生成值的长度
            short addLen = dr["FLENGTH"] is DBNull ? (short)0 : Convert.ToInt16(dr["FLENGTH"]);
            // 如果未从Entity中的条目中取到值，则用固定字符、固定长度代替；
            if (tField == null)
            {
                //一、首先判断固定字符是否为空
                char reChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FRECHAR"].ToString())
                    ? '\0'
                    : Convert.ToChar(dr["FRECHAR"]);
                // 若固定长度不为空
                if (reChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Element
                        ||
                        codebyType == CodeRuleCodeBy.Both)
                    {

                        // 追加值
                        fieldResult["NumberValue"] = new string(reChar, addLen);
                        return;
                    }
                }
                //二、若该字段非编号受控，则进行添加
                if (reChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Flow ||
                        codebyType == CodeRuleCodeBy.Both)
                    {
                        // 追加值
                        fieldResult["FlowCodeByValue"] = new string(reChar, addLen);
                    }
                }
                return;
            }
            StringBuilder numberValue = new StringBuilder();
            object tData = null;
            string tempValue = "";
            bool isBasefieldNameData = false;

            // A BasePropertyField is read through the object referenced by its ControlField, and
            // GetBaseDataPropertyValue pulls the property from that object. When no referenced
            // object is found, the text stays empty.
            if (tField is BasePropertyField)
            {
                isBasefieldNameData = true;
                var baseCtrlDate = GetFieldValue(tField.ControlField, dataObject) as DynamicObject;
                if (baseCtrlDate != null)
                {
                    tempValue = this.GetBaseDataPropertyValue(tField, baseCtrlDate);
                }
            }
            else
            {
                tData = GetFieldValue(tField, dataObject);
            }

            var tempValueStr = string.Empty;
            if (isBasefieldNameData)
            {
                tempValueStr = tempValue;
            }
            else
            {
                tempValueStr = null == tData ? string.Empty : tData.ToString();
            }
            //如果是空
            if (string.IsNullOrWhiteSpace(tempValueStr))
            {
                // Whitespace-only values become empty, so they go through the same cut-or-pad path
                // as a missing value.
                tempValueStr = string.Empty;
            }

            //二、编码受控字段，取编码受控字段
            string format = dr["FFORMAT"].ToString();
            // FFORMAT "U" or "L", in either case, converts the text to invariant upper or lower
            // case; any other format is ignored for text.
            if (StringUtils.EqualsIgnoreCase(format, "U"))
            {
                tempValueStr = tempValueStr.ToUpperInvariant();
            }
            else if (StringUtils.EqualsIgnoreCase(format, "L"))
            {
                tempValueStr = tempValueStr.ToLowerInvariant();
            }
            // 取整个数字值
            if (addLen == 0)
            {
                numberValue.Append(tempValueStr);
            }
            else if (addLen <= tempValueStr.Length)
            {
                short cutStyle = dr["FCUTSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FCUTSTYLE"]);
                // 截取
                if (cutStyle == 1)
                {
                    numberValue.Append(tempValueStr.Substring(0, addLen));
                }
                else
                {
                    numberValue.Append(tempValueStr.Substring(tempValueStr.Length - addLen,
                        addLen));
                }
            }
            else
            {
                // An empty value with FLENGTH above zero lands here and becomes FLENGTH copies of
                // FADDCHAR for every role. The number and date getters fill empty values only for
                // Element or Both.
                char withChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FADDCHAR"].ToString())
                    ? '\0'
                    : Convert.ToChar(dr["FADDCHAR"]);
                short addStyle = dr["FADDSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FADDSTYLE"]);
                if (withChar != '\0' && addStyle == 0)
                {
                    numberValue.Append(new string(withChar, (addLen - tempValueStr.Length)));
                }
                numberValue.Append(tempValueStr);
                if (withChar != '\0' && addStyle == 1)
                {
                    numberValue.Append(new string(withChar, (addLen - tempValueStr.Length)));
                }
            }

            if (codebyType == CodeRuleCodeBy.Flow || codebyType == CodeRuleCodeBy.Both)
            {
                fieldResult["FlowCodeByValue"] = numberValue.ToString();
                fieldResult["FlowCodeExpression"] = "(" + numberValue + ")";
            }
            if (codebyType == CodeRuleCodeBy.Element ||
                codebyType == CodeRuleCodeBy.Both)
            {
                fieldResult["NumberValue"] = numberValue.ToString();

            }
        }

        /// <summary>
        /// 取出BaseDataProperty类型字段的值
        /// </summary>
        /// <param name="tField"></param>
        /// <param name="controlDy"></param>
        /// <returns></returns>
        private string GetBaseDataPropertyValue(Field tField, DynamicObject controlDy)
        {
            // Reads the source property named by the BasePropertyField from the referenced object.
            // A DynamicObject value yields its "Name" entry, any other non-null value its text,
            // and null an empty string.
            var baseData = "";
            var baseProF = tField as BasePropertyField;

            DynamicProperty tp;
            // Direct hit: the source property exists on the referenced object itself.
            if (controlDy.DynamicObjectType.Properties.TryGetValue(baseProF.SourceField.PropertyName, out tp))
            {
                var val = controlDy[tp];
                if (val is DynamicObject)
                {
                    var dynamicControlValue = val as DynamicObject;
                    baseData = dynamicControlValue["Name"].ToString();
                }
                else if (val != null)
                {
                    baseData = val.ToString();
                }
            }
            else
            {
                // When the property is not directly on the object, FindBaseDataProperty searches
                // its children and reports which object owns the match, and the value is read from
                // that owner.
                DynamicObject outDy;
                DynamicProperty dp = FindBaseDataProperty(controlDy, baseProF.SourceField.PropertyName, out outDy);
                if (dp != null)
                {
                    baseData = Convert.ToString(dp.GetValue(outDy));
                }
            }

            return baseData;
        }

        /// <summary>
        /// 获取当前控件子类型动态属性
        /// </summary>
        /// <param name="dy"></param>
        /// <param name="key"></param>
        /// <param name="outDy"></param>
        /// <returns></returns>
        private DynamicProperty FindBaseDataProperty(DynamicObject dy, string key, out DynamicObject outDy)
        {
            // Depth-first search by property name. Simple properties are compared by name,
            // collection properties are searched through their first row, and complex properties
            // through the referenced object. outDy starts as dy and is replaced by the owner of
            // the match. The method returns null when nothing matches, leaving outDy as dy.
            DynamicProperty dp = null;
            var dps = dy.DynamicObjectType.Properties;
            outDy = dy;
            foreach (DynamicProperty item in dps)
            {
                if (item is ISimpleProperty)
                {
                    if (item.Name == key)
                    {
                        dp = item;
                        break;
                    }
                }
                else if (item is ICollectionProperty)
                {
                    // Collections are searched through their first row only; null or empty
                    // collections are skipped.
                    var dos = dy[item.Name] as DynamicObjectCollection;
                    if (dos == null || dos.Count == 0)
                    {
                        continue;
                    }
                    DynamicObject dyEntry = dos[0];
                    if (dyEntry == null)
                    {
                        continue;
                    }
                    DynamicObject outEntryDy = null;
                    dp = FindBaseDataProperty(dyEntry, key, out outEntryDy);
                    // The first match ends the loop, so a name present in several children
                    // resolves to the earliest one in property order.
                    if (dp != null && dp.Name == key)
                    {
                        outDy = outEntryDy;
                        break;
                    }
                }
                else if (item is IComplexProperty)
                {
                    var dynamicComplex = dy[item.Name] as DynamicObject;
                    if (dynamicComplex != null)
                    {
                        DynamicObject tempOutDy = null;
                        dp = FindBaseDataProperty(dynamicComplex, key, out tempOutDy);
                        if (dp != null && dp.Name == key)
                        {
                            outDy = tempOutDy;
                            break;
                        }
                    }
                }
            }
            return dp;
        }
        #endregion

        #region 长度为13的下拉列表

        /// <summary>
        /// 下拉列表
        /// </summary>
        private void GetComboFieldValue(DynamicObject dataObject,
            DataRow dr,
            ref Dictionary<string, object> fieldResult,
            bool addField = true)
        {
            // Reads a combo field, either as its stored value or as the caption of the matching
            // item. An empty key or a null entity returns before the dictionary is touched, after
            // the field has already been registered.
            string fieldKey = (dr["FPROJECTID"] is DBNull ? string.Empty : dr["FPROJECTID"].ToString());
            if (string.IsNullOrWhiteSpace(fieldKey))
            {
                return;
            }
            var field =
                this.Businessinfo.GetFieldList().Find(p => p.Key == fieldKey);
            var codebyType = GetCodeByType(dr);
            if (addField)
            {
                AddFieldToCollection(codebyType, field);
            }

            if (dataObject == null)
                return;

            // Cleared only here, after the two early returns. FlowCodeExpression is never cleared
            // by this method.
            fieldResult["NumberValue"] = string.Empty;
            fieldResult["FlowCodeByValue"] = string.Empty;
            short length = dr["FLENGTH"] is DBNull ? (short)0 : Convert.ToInt16(dr["FLENGTH"]);
            if (field == null)
            {
                char reChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FRECHAR"].ToString())
                    ? '\0'
                    : Convert.ToChar(dr["FRECHAR"]);
                // 若固定长度不为空
                if (reChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Element
                        ||
                        codebyType == CodeRuleCodeBy.Both)
                    {
                        // 追加值
                        fieldResult["NumberValue"] = new string(reChar, length);
                        return;
                    }
                }
                //二、若该字段非编号受控，则进行添加
                if (reChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Flow ||
                        codebyType == CodeRuleCodeBy.Both)
                    {
                        // 追加值
                        fieldResult["FlowCodeByValue"] = new string(reChar, length);
                    }
                }
                return;
            }
            string tempValue = string.Empty;
            // If the key matches a field that is not a ComboField, tempValue stays empty and only
            // padding applies.
            ComboField tField = field as ComboField;

            if (tField != null)
            {
                var tData = GetFieldValue(tField, dataObject);
                string tempValueIndex = tData == null ? string.Empty : tData.ToString();
                // 当前位置状态:0-对照值,1-显示值,2-翻译值
                var dataType = dr["FPROJECTPROPERTY"] is DBNull ? 0 : Convert.ToInt32(dr["FPROJECTPROPERTY"]);
                // With the name property selected, the stored value is matched case-insensitively
                // against each item's Value and replaced by that item's Caption; no match gives an
                // empty string. Otherwise, the stored value itself is used.
                if (dataType == (int)CodeRuleItemFieldProperty.Name)
                {
                    var items = tField.EnumObject["Items"] as DynamicObjectCollection;

                    if (items != null)
                    {
                        var dynamicObject = items.FirstOrDefault(f =>
                            StringUtils.EqualsIgnoreCase(f["Value"].ToString(), tempValueIndex));
                        tempValue = dynamicObject == null ? string.Empty : dynamicObject["Caption"].ToString();
                    }
                }
                else
                {
                    tempValue = tempValueIndex;
                }
            }
            short cutStyle = dr["FCUTSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FCUTSTYLE"]);
            StringBuilder numberValue = new StringBuilder();
            // 取整个数字值
            if (length == 0)
            {
                numberValue.Append(tempValue);
            }
            else if (length <= tempValue.Length)
            {
                // 截取，1取左
                numberValue.Append(
                    cutStyle == 1 ? tempValue.Substring(0, length)
                        : tempValue.Substring(tempValue.Length - length, length)
                    );
            }
            else
            {
                // The pad rule matches the other getters. For example, value "1" with FLENGTH 3
                // and '0' gives "001" for style 0 and "100" for style 1.
                char withChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FADDCHAR"].ToString())
                    ? '\0'
                    : Convert.ToChar(dr["FADDCHAR"]);
                short addStyle = dr["FADDSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FADDSTYLE"]);
                if (withChar != '\0' && addStyle == 0)
                {
                    numberValue.Append(new string(withChar, length - tempValue.Length));
                }
                numberValue.Append(tempValue);
                if (withChar != '\0' && addStyle == 1)
                {
                    numberValue.Append(new string(withChar, length - tempValue.Length));
                }
            }

            if (codebyType == CodeRuleCodeBy.Flow || codebyType == CodeRuleCodeBy.Both)
            {
                fieldResult["FlowCodeByValue"] = numberValue.ToString();
                fieldResult["FlowCodeExpression"] = "(" + numberValue + ")";
            }


            if (codebyType == CodeRuleCodeBy.Element ||
                codebyType == CodeRuleCodeBy.Both)
            {
                fieldResult["NumberValue"] = numberValue.ToString();
            }
        }

        #endregion

        #region 长度为23的基础资料

        /// <summary>
        /// 基础资料类
        /// </summary>
        private void GetLookupFieldValue(DynamicObject dataObject,
            DataRow dr,
            ref Dictionary<string, object> fieldResult,
            bool addField = true)
        {
            // Resolves a base-data style field to the referenced object and takes its number, name
            // or help code, as chosen by FPROJECTPROPERTY.
            fieldResult["NumberValue"] = "";
            fieldResult["FlowCodeByValue"] = "";
            string fieldKey = (dr["FPROJECTID"] is DBNull ? "" : dr["FPROJECTID"].ToString());
            var field = this.Businessinfo.GetFieldList().Find(p => p.Key == fieldKey);
            CodeRuleCodeBy codebyType = GetCodeByType(dr);
            if (addField)
            {
                AddFieldToCollection(codebyType, field);
            }
            // This check comes after the lookup and registration, so a row with an empty key still
            // passes through Find and AddFieldToCollection.
            if (string.IsNullOrWhiteSpace(fieldKey))
            {
                return;
            }
            if (dataObject == null)
                return;
            // 四、生成值的长度
            short length = dr["FLENGTH"] is DBNull ? (short)0 : Convert.ToInt16(dr["FLENGTH"]);
            // 如果未从Entity中的条目中取到值，则用固定字符、固定长度代替；
            if (field == null)
            {
                //一、首先判断固定字符是否为空
                char reChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FRECHAR"].ToString())
                    ? '\0'
                    : Convert.ToChar(dr["FRECHAR"]);
                // 若固定长度不为空
                if (reChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Element
                        ||
                        codebyType == CodeRuleCodeBy.Both)
                    {

                        // 追加值
                        fieldResult["NumberValue"] = new string(reChar, length);
                        return;
                    }
                }
                // 二、若该字段非编号受控，则进行添加
                if (reChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Flow
                        ||
                        codebyType == CodeRuleCodeBy.Both)
                    {
                        // 追加值
                        fieldResult["FlowCodeByValue"] = new string(reChar, length);
                    }
                }
                return;
            }

            StringBuilder numberValue = new StringBuilder();
            object dataObj = GetFieldValue(field, dataObject);
            string tempValue = "";

            // 五：当前基础资料字段项目属性赋值，增加项目属性
            int projectProperty = dr["FPROJECTPROPERTY"] is DBNull
                ? 0
                : Convert.ToInt32(dr["FPROJECTPROPERTY"]);

            #region 取动态关联基础资料字段（基础资料，查询基础资料，核算项目、辅助属性等）的实际值

            // actualDy starts as the reference already held in the entity. The steps below may
            // replace it with a loaded or looked-up object.
            DynamicObject actualDy = dataObj as DynamicObject;

            // 动态关联基础资料字段（核算项目、辅助属性等）
            if (field is BillTypeField)
            {
                // 查询节点时，动态关联字段的引用对象没有自动取值并缓存，导致业务对象为空
                if (null == dataObj)
                {
                    // A bill-type field with no cached reference is loaded through
                    // BusinessDataReader, using the ID stored in its reference property.
                    var btField = field as BillTypeField;
                    var srcBaseDataID = btField.RefIDDynamicProperty.GetValue(dataObject);
                    BusinessDataReader businessDataReader = new BusinessDataReader(this.Context);
                    dataObj = businessDataReader.LoadSingle(srcBaseDataID,
                        btField.RefFormDynamicObjectType,
                        false);
                    actualDy = dataObj as DynamicObject;
                }

                // 视图单据类型字段单独处理
                if (Businessinfo.GetForm().ElementType == ElementTypes.ELEMENT_TYPE_BILLFORM)
                {
                    // On bill forms, the object is swapped for the entry in the first
                    // BillTypeField's BillTypeInfo whose Id equals the loaded object's Id. If no
                    // entry matches, actualDy becomes null; a null dataObj here throws when its Id
                    // is read.
                    var refBillFld =
                        Businessinfo.GetFieldList()
                            .Find(p => p is BillTypeField) as BillTypeField;
                    if (refBillFld != null)
                    {
                        var btInfoList = refBillFld.BillTypeInfo;
                        // 获取子类Id
                        actualDy = btInfoList.Find(p => p["Id"].ToString()
                            .Equals(((DynamicObject)dataObj)["Id"].ToString()));
                    }
                }
            }

            // 基础资料类型字段
            if (actualDy == null && field is BaseDataField)
            {
                // For base-data fields that are still unresolved, the reference ID is read from
                // the header, or from the first entry row when the property lives on an entry.
                var baseField = field as BaseDataField;
                // 动态属性
                if (null != baseField.RefIDDynamicProperty)
                {
                    object refBaseId = null;
                    // 在主列表取
                    if (dataObject.DynamicObjectType.Properties.Contains(baseField.RefIDDynamicProperty))
                    {
                        refBaseId = baseField.RefIDDynamicProperty.GetValue(dataObject);
                    }
                    // 在单据体上取
                    else if (dataObject.DynamicObjectType.Properties.Contains(baseField.Entity.EntryName))
                    {
                        var entryCol = dataObject[baseField.Entity.EntryName] as DynamicObjectCollection;
                        if (entryCol != null && entryCol.Count > 0)
                        {
                            refBaseId = baseField.RefIDDynamicProperty.GetValue(entryCol[0]);
                        }
                    }
                    int refId;
                    // Only an ID that parses as a positive int triggers the ViewService load.
                    // Zero, negative or non-numeric IDs leave actualDy null, and therefore leave
                    // the text empty.
                    if (!ObjectUtils.IsNullOrEmpty(refBaseId)
                        && refBaseId != null
                        && int.TryParse(refBaseId.ToString(), out refId)
                        && refId > 0)
                    {
                        ViewService vs = new ViewService();
                        actualDy = vs.LoadSingle(this.Context, refBaseId, baseField.RefFormDynamicObjectType);
                    }
                }
            }

            #endregion
            // With no resolved object, or with FPROJECTPROPERTY 0, tempValue stays empty, and the
            // padding below may still fill it.
            if (actualDy != null && projectProperty > 0)
            {
                switch ((CodeRuleItemFieldProperty)projectProperty)
                {
                    case CodeRuleItemFieldProperty.Text:
                        if (field is BaseDataField)
                        {
                            var tmpField = (field as BaseDataField);
                            // The number is read through the property named by the field's
                            // NumberProperty. The AssistantField test on "FNumber" runs afterwards
                            // and wins when both apply.
                            if (actualDy.DynamicObjectType.Properties.ContainsKey(tmpField.NumberProperty.PropertyName))
                            {
                                tempValue = actualDy[tmpField.NumberProperty.PropertyName] == null
                                    ? ""
                                    : actualDy[tmpField.NumberProperty.PropertyName].ToString();
                            }
                        }
                        // The same order holds for names: an AssistantField match on "FDataValue"
                        // overrides a value read through NameProperty.
                        if (field is AssistantField &&
                                 actualDy.DynamicObjectType.Properties.ContainsKey("FNumber"))
                        {
                            // 辅助资料类型
                            tempValue = actualDy["FNumber"] == null ? "" : actualDy["FNumber"].ToString();
                        }

                        break;
                    case CodeRuleItemFieldProperty.Name:
                        if (field is BaseDataField)
                        {
                            var tmpField = (field as BaseDataField);
                            if (actualDy.DynamicObjectType.Properties.ContainsKey(tmpField.NameProperty.PropertyName))
                            {
                                tempValue = actualDy[tmpField.NameProperty.PropertyName] == null
                                    ? ""
                                    : actualDy[tmpField.NameProperty.PropertyName].ToString();
                            }
                        }
                        if (field is AssistantField
                                 && actualDy.DynamicObjectType.Properties.ContainsKey("FDataValue"))
                        {
                            // 辅助资料类型
                            tempValue = actualDy["FDataValue"] == null ? "" : actualDy["FDataValue"].ToString();
                        }
                        break;
                    case CodeRuleItemFieldProperty.HelpCode:
                        // The help code is read by a fixed property name for any field type, and
                        // only when the object has that property.
                        if (actualDy.DynamicObjectType.Properties.ContainsKey("HelpCode"))
                        {
                            tempValue = actualDy["HelpCode"] == null ? "" : actualDy["HelpCode"].ToString();
                        }
                        break;
                    default:
                        // 当前位置状态:0-对照值,1-显示值,2-翻译值
                        break;
                }
            }

            // The same cut-or-pad rule applies. For example, a name "Steel" with FLENGTH 3 gives
            // "Ste" for cut style 1 and "eel" otherwise.
            short cutStyle = dr["FCUTSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FCUTSTYLE"]);
            // 取整个数字值
            if (length == 0)
            {
                numberValue.Append(tempValue);
            }
            else if (length <= tempValue.Length)
            {
                // 截取，1取左
                if (cutStyle == 1)
                {
                    numberValue.Append(tempValue.Substring(0, length));
                }
                else
                {
                    numberValue.Append(tempValue.Substring(tempValue.Length - length,
                        length));
                }
            }
            else
            {
                char withChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr["FADDCHAR"].ToString())
                    ? '\0'
                    : Convert.ToChar(dr["FADDCHAR"]);
                short addStyle = dr["FADDSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(dr["FADDSTYLE"]);
                if (withChar != '\0' && addStyle == 0)
                {
                    numberValue.Append(new string(withChar, length - tempValue.Length));
                }
                numberValue.Append(tempValue);
                if (withChar != '\0' && addStyle == 1)
                {
                    numberValue.Append(new string(withChar, length - tempValue.Length));
                }
            }

            // Routing by role is the same as in the other getters; None leaves every key empty.
            if (codebyType == CodeRuleCodeBy.Flow || codebyType == CodeRuleCodeBy.Both)
            {
                fieldResult["FlowCodeByValue"] = numberValue.ToString();
                fieldResult["FlowCodeExpression"] = "(" + numberValue + ")";
            }


            if (codebyType == CodeRuleCodeBy.Element ||
                codebyType == CodeRuleCodeBy.Both)
            {
                fieldResult["NumberValue"] = numberValue.ToString();
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// 获取已生成编号的长度
        /// 非编号要素为长度
        /// 编号要素为0
        /// 流水原样输出
        /// </summary>
        /// <returns></returns>
        internal int GetGenNoLen()
        {
            // Adds up the code length predicted by the rule rows. Fixed-text rows count their
            // generated text, Flow rows and code-element rows count their configured FLENGTH, and
            // each also adds its separator's length. For example, fixed "AB" with separator "-"
            // plus a Flow row with FLENGTH 5 gives 3 + 5 = 8.
            int result = 0;
            int projectLen;
            int fieldType;
            string projectsep;
            bool isComboF;
            Dictionary<string, object> fieldResult;
            foreach (var codeEntry in this.CodeRuleEntrys)
            {
                projectLen = codeEntry["FLENGTH"] is DBNull ? 0 : Convert.ToInt32(codeEntry["FLENGTH"]);
                fieldType = Convert.ToInt32(codeEntry["FPROJECTTYPE"]);
                projectsep = ObjectUtils.IsNullOrEmptyOrWhiteSpace(codeEntry["FSEPERATOR"].ToString())
                        ? string.Empty
                        : codeEntry["FSEPERATOR"].ToString();
                // Rows that only control the sequence are left out, because their value never
                // appears in NumberValue.
                isComboF = codeEntry["FCODEELEMENT"].ToString().Equals(CheckString);
                if (isComboF || CodeRuleProjectType.Text == (CodeRuleProjectType)fieldType ||
                    CodeRuleProjectType.Flow == (CodeRuleProjectType)fieldType)
                {
                    if (CodeRuleProjectType.Text == (CodeRuleProjectType)fieldType)
                    {
                        fieldResult = new Dictionary<string, object>();
                        // A fresh dictionary is enough, because GetFixTextValue writes the key
                        // read here. Fixed text with FLENGTH 0 counts its full length.
                        GetFixTextValue(codeEntry, ref fieldResult);
                        result += fieldResult["NumberValue"].ToString().Length + projectsep.Length;
                    }
                    else
                    {
                        // Counts the configured FLENGTH, not the text a field actually produced; a
                        // code-element row with FLENGTH 0 adds only its separator.
                        result += projectLen + projectsep.Length;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 处理编码受控，重新生成编码按值
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool IsSameByValue(DataRow data)
        {
            // Variant for a flat query row. It rebuilds the sequence-controlling part from the
            // row's columns through GetCodebyFromType and compares it, case-sensitively, with
            // FlowCodeByValue. Long-text, date, base, combo and second-text rows contribute, Flow
            // rows add PlaceHolder, and every other type adds nothing.
            var flowCodeByValue = new StringBuilder();
            int fieldType;
            foreach (var item in this.CodeRuleEntrys)
            {
                fieldType = Convert.ToInt32(item["FPROJECTTYPE"]);
                switch ((CodeRuleProjectType)fieldType)
                {
                    case CodeRuleProjectType.LongText:
                        flowCodeByValue.Append(GetCodebyFromType(item, data, fieldType));
                        break;
                    case CodeRuleProjectType.Date:
                        flowCodeByValue.Append(GetCodebyFromType(item, data, fieldType));
                        break;
                    case CodeRuleProjectType.Base:
                        flowCodeByValue.Append(GetCodebyFromType(item, data, fieldType));
                        break;
                    case CodeRuleProjectType.Combo:
                        flowCodeByValue.Append(GetCodebyFromType(item, data, fieldType));
                        break;
                    case CodeRuleProjectType.Text2:
                        flowCodeByValue.Append(GetCodebyFromType(item, data, fieldType));
                        break;
                    case CodeRuleProjectType.Flow:
                        flowCodeByValue.Append(PlaceHolder);
                        break;
                    default:
                        // 其他不参与编码，如附件字段，视为同一编码
                        break;
                }
            }
            return flowCodeByValue.ToString().Equals(FlowCodeByValue);
        }

        /// <summary>
        /// 获取根据值生成编码的规则值
        /// </summary>
        /// <param name="drRule"></param>
        /// <param name="drData"></param>
        /// <param name="fieldType"></param>
        /// <returns></returns>
        private string GetCodebyFromType(DataRow drRule, DataRow drData, int fieldType)
        {
            // Returns the sequence-controlling text for one rule row, read from a query row
            // instead of an entity; a null rule row gives an empty string.
            if (drRule == null)
            {
                return string.Empty;
            }
            // Element and None rows return empty, since they take no part in FlowCodeByValue.
            CodeRuleCodeBy codebyType = GetCodeByType(drRule);
            if (codebyType != CodeRuleCodeBy.Flow && codebyType != CodeRuleCodeBy.Both)
            {
                return string.Empty;
            }
            StringBuilder numberValue = new StringBuilder();

            string projectId = (drRule["FPROJECTID"] is DBNull ? string.Empty : drRule["FPROJECTID"].ToString());
            if (string.IsNullOrEmpty(projectId))
            {
                return string.Empty;
            }
            // 四、生成值的长度
            short length = drRule["FLENGTH"] is DBNull ? (short)0 : Convert.ToInt16(drRule["FLENGTH"]);
            var field = this.Businessinfo.GetFieldList().Find(p => p.Key == projectId);
            if (field == null)
            {
                //一、首先判断固定字符是否为空
                char reChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(drRule["FRECHAR"].ToString())
                    ? '\0'
                    : Convert.ToChar(drRule["FRECHAR"]);
                // 若固定长度不为空
                if (reChar != '\0')
                {
                    if (codebyType == CodeRuleCodeBy.Flow
                        ||
                        codebyType == CodeRuleCodeBy.Both)
                    {
                        // 追加值
                        return new string(reChar, length);
                    }
                }
                return string.Empty;
            }
            string tempValue = string.Empty;
            string format = drRule["FFORMAT"].ToString();
            switch ((CodeRuleProjectType)fieldType)
            {
                //基础资料
                case CodeRuleProjectType.Base:
                    {

                        int projectProperty = drRule["FPROJECTPROPERTY"] is DBNull
                                ? 0
                                : Convert.ToInt32(drRule["FPROJECTPROPERTY"]);
                        var lookUpField = field as BaseDataField;
                        if (lookUpField == null || lookUpField.LookUpObject == null)
                        {
                            return string.Empty;
                        }
                        var lookupObj = lookUpField.LookUpObject;
                        switch ((CodeRuleItemFieldProperty)projectProperty)
                        {
                            case CodeRuleItemFieldProperty.Text:
                                // The column name joins the field's FieldName with the lookup
                                // object's number or name field name; FieldName "FA" with number
                                // field "FB" reads column "FAFB". A missing or DBNull column
                                // returns empty without padding.
                                string fieldName = string.Format("{0}{1}", lookUpField.FieldName, lookupObj.NumberFieldName);
                                if (!drData.Table.Columns.Contains(fieldName) || drData[fieldName] is DBNull || drData[fieldName] == null)
                                {
                                    return string.Empty;
                                }
                                tempValue = drData[fieldName].ToString();
                                break;
                            case CodeRuleItemFieldProperty.Name:
                                string tmpFieldName = string.Format("{0}{1}", lookUpField.FieldName, lookupObj.NameFieldName);
                                if (!drData.Table.Columns.Contains(tmpFieldName) || drData[tmpFieldName] is DBNull || drData[tmpFieldName] == null)
                                {
                                    return string.Empty;
                                }
                                tempValue = drData[tmpFieldName].ToString();
                                break;
                            default:
                                // 当前位置状态:0-对照值,1-显示值,2-翻译值
                                break;
                        }
                        break;
                    }
                //下拉字段
                case CodeRuleProjectType.Combo:
                    {
                        var comboField = field as ComboField;
                        if (comboField == null || comboField.EnumObject == null)
                        {
                            return string.Empty;
                        }
                        if (!drData.Table.Columns.Contains(comboField.FieldName))
                        {
                            return string.Empty;
                        }
                        // The raw stored combo value is read from the column named by FieldName,
                        // and DBNull becomes empty.
                        tempValue = drData[comboField.FieldName] is DBNull
                            ? string.Empty
                            : drData[comboField.FieldName].ToString();
                        var projectProperty = drRule["FPROJECTPROPERTY"] is DBNull
                           ? 0
                           : Convert.ToInt32(drRule["FPROJECTPROPERTY"]);
                        // 当前位置状态:0-对照值,1-显示值,2-翻译值
                        if (projectProperty == (int)CodeRuleItemFieldProperty.Name)
                        {
                            // Caption lookup works as in GetComboFieldValue: a case-insensitive
                            // match on Value, with empty text when no item matches.
                            var items = comboField.EnumObject["Items"] as DynamicObjectCollection;
                            if (items != null)
                            {
                                var dynamicObject = items.FirstOrDefault(f =>
                                    StringUtils.EqualsIgnoreCase(f["Value"].ToString(), tempValue));
                                tempValue = dynamicObject == null ? string.Empty : dynamicObject["Caption"].ToString();
                            }
                        }
                        break;
                    }
                case CodeRuleProjectType.LongText:
                    {
                        // A missing column leaves the text empty, and the shared rule below then
                        // pads it; upper- or lower-case conversion follows FFORMAT as in
                        // GetTextFieldValue.
                        if (drData.Table.Columns.Contains(field.FieldName))
                        {
                            tempValue = drData[field.FieldName].ToString();
                        }
                        if (StringUtils.EqualsIgnoreCase(format, "U"))
                        {
                            tempValue = tempValue.ToUpperInvariant();
                        }
                        else if (StringUtils.EqualsIgnoreCase(format, "L"))
                        {
                            tempValue = tempValue.ToLowerInvariant();
                        }
                        break;
                    }
                // 日期
                case CodeRuleProjectType.Date:
                    {
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(format))
                        {
                            format = "yyyyMMdd";
                        }
                        DateTime tempDate;
                        // The column text is parsed by DateTime.TryParse under the current
                        // culture; a missing column or unparsable text returns empty with no
                        // padding.
                        if (!drData.Table.Columns.Contains(field.FieldName) || !DateTime.TryParse(drData[field.FieldName].ToString(), out tempDate))
                        {
                            return string.Empty;
                        }
                        if (format.Length > 0)
                        {
                            tempValue = tempDate.ToString(format);
                        }
                        else
                        {
                            tempValue = tempDate.ToString();
                        }
                        break;
                    }
            }
            // 五.截取方式
            var cutStyle = drRule["FCUTSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(drRule["FCUTSTYLE"]);

            //二、编码受控字段，取编码受控字段
            // 取整个数字值
            if (length == 0)
            {
                // The cut-or-pad rule here matches the entity getters, so both IsSameByValue paths
                // build their text the same way before comparing with FlowCodeByValue.
                numberValue.Append(tempValue);
            }
            else if (length <= tempValue.Length)
            {
                // 截取
                if (cutStyle == 1)
                {
                    numberValue.Append(tempValue.Substring(0, length));
                }
                else
                {
                    numberValue.Append(tempValue.Substring(tempValue.Length - length,
                        length));
                }
            }
            else
            {
                // 分隔符 
                var withChar = ObjectUtils.IsNullOrEmptyOrWhiteSpace(drRule["FADDCHAR"].ToString())
                    ? '\0'
                    : Convert.ToChar(drRule["FADDCHAR"]);
                // 三、添加方式
                var addStyle = drRule["FADDSTYLE"] is DBNull ? (short)0 : Convert.ToInt16(drRule["FADDSTYLE"]);

                // For example, value "A1" with FLENGTH 4 and FADDCHAR 'X' gives "XXA1" for style 0
                // and "A1XX" for style 1.
                if (withChar != '\0' && addStyle == 0)
                {
                    numberValue.Append(new string(withChar, (length - tempValue.Length)));
                }
                // 补足编码
                numberValue.Append(tempValue);
                if (withChar != '\0' && addStyle == 1)
                {
                    numberValue.Append(new string(withChar, (length - tempValue.Length)));
                }
            }
            return numberValue.ToString();

        }

    }
}
