/*
 * Fills in merge-title templates for a warning message in two passes. First, variable values are
 * read from one data row through MessageVariableContianer, and the result-count entries are added;
 * each key is then replaced in the title text. Second, when SUM tokens are listed, their totals
 * are computed by SUMMergeTitle over all items or rows and applied by ArithmeticGoalString.
 * GetMergeTitleResult handles both the plain title and the localized title. GetMergeTitle handles
 * only the plain title, for rows taken from WarnObjectDataCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.Warn.MergeTitle
{
    /// <summary>
    /// 合并标题【合并标题格式字符串 + 变量标题取值字段】
    /// </summary>
    public class MergeTitleParser
    {
        public VariableFieldCollection MegerTitleVariableFieldCollection { get; private set; }

        public WarnVariableField[] MegerTitleVariableFields { get; private set; }

        public MessageVariableContianer MessageVariableContianer { get; private set; }

        /// <summary>
        /// 合并消息处理器
        /// </summary>
        /// <param name="megerTitleVariableFieldCollection">合并变量标题字段集合</param>
        /// <param name="messageVariableContianer"></param>
        public MergeTitleParser(VariableFieldCollection megerTitleVariableFieldCollection, MessageVariableContianer messageVariableContianer)
        {
            // When the collection is null, MegerTitleVariableFields stays null. No row variables
            // are then read, and only the count entries get replaced.
            this.MegerTitleVariableFieldCollection = megerTitleVariableFieldCollection;
            if (megerTitleVariableFieldCollection != null)
            {
                this.MegerTitleVariableFields = megerTitleVariableFieldCollection.ToArray();
            }
            this.MessageVariableContianer = messageVariableContianer;
        }

        public MergeTitleResult GetMergeTitleResult(WarnMessage warnMessage, List<WarnMessageItem> warnMessageItems, MergeTitleInfo mergeTitleInfo)
        {
            MergeTitleResult results = new MergeTitleResult();

            List<WarnMessageItem> liWarnMsgItems = warnMessageItems;
            // 变量值结果
            VariableValueDictionary variableValues = null;
            // Variable values come from the first item's row only. With no title fields or no
            // items, an empty dictionary is used instead.
            if ((MegerTitleVariableFields != null) && !ListUtils.IsEmpty(liWarnMsgItems))
            {
                variableValues = MessageVariableContianer.GetDataSourceRowVariables(liWarnMsgItems.First().WarnRowData, MegerTitleVariableFields);
            }
            else
            {
                variableValues = new VariableValueDictionary();
            }
            // The localized template goes through WarnParserHelper.CloneValue before replacement,
            // while the plain template is read from MergeTileValue.
            LocaleValue strMergeTitle_L = WarnParserHelper.CloneValue(warnMessage.FormatMergeTitle);
            string strMergeTitle = warnMessage.MergeTileValue;
            // 增加_单据数和结果数变量
            variableValues.Set("{WarnResult.Count}", liWarnMsgItems.Count.ToString());
            variableValues.Set("{WarnResult.BillCount}", warnMessage.WarnResulBillCount.ToString());

            // Title_L stays null when the message has no localized format. The plain title is
            // filled in either way.
            if (strMergeTitle_L != null)
            {   // Message标题
                strMergeTitle_L = ReplaceVariableValue(variableValues, strMergeTitle_L);
                // Variables are replaced before SUM tokens, so the SUM pass sees text whose
                // variable keys are already filled in.
                strMergeTitle_L = ReplaceSUMField(warnMessage, liWarnMsgItems, strMergeTitle_L, mergeTitleInfo.SumItems);
            }
            // 替换变量
            strMergeTitle = ReplaceVariableValue(variableValues, strMergeTitle);
            // 替换汇总变量
            strMergeTitle = ReplaceSUMField(warnMessage, liWarnMsgItems, strMergeTitle, mergeTitleInfo.SumItems);

            results.Title_L = strMergeTitle_L;
            results.Title = strMergeTitle;

            return results;
        }

        /// <summary>
        /// 获取没有表分录的合并标题内容(不支持国际化解析)
        /// </summary>
        /// <param name="warnMessage"></param>
        /// <returns></returns>
        public string GetMergeTitle(WarnMessage warnMessage, MergeTitleInfo mergeTitleInfo)
        {
            // With no data collection or no rows, the result is an empty string and nothing is
            // computed.
            if ((warnMessage.WarnObjectDataCollection == null) || warnMessage.WarnObjectDataCollection.Rows.Count() == 0)
            {
                return string.Empty;
            }
            VariableValueDictionary variableValues = null;
            if (MegerTitleVariableFields != null)
            {
                // Variable values come from the first row only.
                variableValues = MessageVariableContianer.GetDataSourceRowVariables(warnMessage.WarnObjectDataCollection.Rows.First(), MegerTitleVariableFields);
            }
            else
            {
                variableValues = new VariableValueDictionary();
            }

            // Only the row count is added here. Unlike GetMergeTitleResult, there is no bill count
            // entry.
            variableValues.Set("{WarnResult.Count}", warnMessage.WarnObjectDataCollection.Rows.Count().ToString());
            string strMergeTitle = warnMessage.MergeTileValue;
            // 替换变量
            strMergeTitle = ReplaceVariableValue(variableValues, strMergeTitle);
            // 替换汇总变量
            strMergeTitle = ReplaceSUMField(warnMessage, warnMessage.WarnObjectDataCollection.Rows.ToList(), strMergeTitle, mergeTitleInfo.SumItems);
            return strMergeTitle;
        }

        /// <summary>
        /// 替换全部变量值
        /// </summary>
        /// <param name="variableValues"></param>
        /// <param name="strValue"></param>
        /// <returns></returns>
        private string ReplaceVariableValue(VariableValueDictionary variableValues, string strValue)
        {
            // Null, empty or whitespace-only text is returned unchanged.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(strValue))
            {
                return strValue;
            }
            string strTitle = strValue;
            // Each dictionary key is replaced everywhere in the text, in the dictionary's
            // enumeration order. A LocaleValue is rendered with ToString. Any other non-string
            // value becomes null through "as", and string.Replace with a null new value removes
            // the key from the text.
            foreach (var value in variableValues)
            {
                string key = value.Key;
                object valueObj = variableValues.GetObjectValue(value.Key);
                if (valueObj is LocaleValue)
                {   // 则取当前环境下值
                    LocaleValue localeValue = valueObj as LocaleValue;
                    strTitle = strTitle.Replace(key, localeValue.ToString());
                }
                else
                {
                    string strValueItem = valueObj as string;
                    strTitle = strTitle.Replace(key, strValueItem);
                }
            }
            return strTitle;
        }

        /// <summary>
        /// 替换变量值（支持国际化)
        /// </summary>
        /// <param name="variableValues"></param>
        /// <param name="localeValue"></param>
        /// <returns></returns>
        private LocaleValue ReplaceVariableValue(VariableValueDictionary variableValues, LocaleValue localeValue)
        {
            // A null LocaleValue is returned as null.
            if (localeValue == null)
            {
                return localeValue;
            }
            // The same LocaleValue object that was passed in is returned. Its contents change only
            // through WarnUtils.ReplaceLocaleValue.
            LocaleValue newLocalValue = localeValue;
            foreach (var value in variableValues)
            {
                string key = value.Key;
                object valueObj = variableValues.GetObjectValue(value.Key);
                if (valueObj is LocaleValue)
                {   // 则取当前环境下值
                    LocaleValue localeValue1 = valueObj as LocaleValue;
                    WarnUtils.ReplaceLocaleValue(newLocalValue, key, localeValue1);
                }
                else
                {
                    string strValueItem = valueObj as string;
                    WarnUtils.ReplaceLocaleValue(newLocalValue, key, strValueItem);
                }
            }
            return newLocalValue;
        }

        private LocaleValue ReplaceSUMField(WarnMessage warnMessage, List<WarnMessageItem> items, LocaleValue strMergeTitle, List<string> sumItems)
        {
            // Builds a new LocaleValue that keeps every language key of the input, with each
            // language's text run through the string overload.
            LocaleValue newStrMergeTitle = new LocaleValue();
            foreach (var item in strMergeTitle)
            {
                string strValue = item.Value;
                strValue = ReplaceSUMField(warnMessage, items, strValue, sumItems);
                newStrMergeTitle[item.Key] = strValue;
            }
            return newStrMergeTitle;
        }

        private string ReplaceSUMField(WarnMessage warnMessage, List<WarnMessageItem> items, string strMergeTitle, List<string> sumItems)
        {
            string strFormatMergeTitle = strMergeTitle;

            // With no SUM items, the text is returned unchanged, and SUMMergeTitle and
            // ArithmeticGoalString are never created.
            if ((sumItems == null) || (sumItems.Count < 1))
            {
                return strFormatMergeTitle;
            }

            // 替换SUM变量
            SUMMergeTitle sum = new SUMMergeTitle();
            // The SUM values are computed from all the items passed in, not just the first one,
            // and then applied to the title by ArithmeticGoalString.DoIt.
            Dictionary<string, string> dicSUM = sum.DoIt(items, sumItems);
            ArithmeticGoalString arithmeticStr = new ArithmeticGoalString();
            strFormatMergeTitle = arithmeticStr.DoIt(warnMessage, strMergeTitle, dicSUM, null, true);

            return strFormatMergeTitle;
        }

        private LocaleValue ReplaceSUMField(WarnMessage warnMessage, List<WarnRowData> rows, LocaleValue strMergeTitle, List<string> sumItems)
        {
            LocaleValue newStrMergeTitle = new LocaleValue();
            foreach (var item in strMergeTitle)
            {
                string strValue = item.Value;
                strValue = ReplaceSUMField(warnMessage, rows, strValue, sumItems);
                newStrMergeTitle[item.Key] = strValue;
            }
            return newStrMergeTitle;
        }

        private string ReplaceSUMField(WarnMessage warnMessage, List<WarnRowData> rows, string strMergeTitle, List<string> sumItems)
        {
            string strFormatMergeTitle = strMergeTitle;

            // This overload works on raw rows rather than message items. Apart from that, it
            // follows the same steps as the item version.
            if ((sumItems == null) || (sumItems.Count < 1))
            {
                return strFormatMergeTitle;
            }

            // 替换SUM变量
            SUMMergeTitle sum = new SUMMergeTitle();
            Dictionary<string, string> dicSUM = sum.DoIt(rows, sumItems);
            ArithmeticGoalString arithmeticStr = new ArithmeticGoalString();
            strFormatMergeTitle = arithmeticStr.DoIt(warnMessage, strMergeTitle, dicSUM, null, true);

            return strFormatMergeTitle;
        }
    }
}
