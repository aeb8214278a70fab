/*
 * Replaces variable placeholders in a warning message's title and content, and fills the style
 * entries of an optional mobile message. Parse first substitutes into the plain and localized text
 * and writes the result to both the message entity and its wrapped MessageEntity. For the mobile
 * pass, only variables found in the original title or content are kept. Each one is recorded as a
 * style with type-based formatting and then substituted into the mobile title and content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.App.Core.Report;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Orm;
using Kingdee.BOS.App.Core.Warn.Builder;
using Kingdee.BOS.Core.Warn;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 消息变量值赋值
    /// </summary>
    public class MessageVariableValuePaser
    {
        /// <summary>
        /// 解析的内容
        /// </summary>
        public ParsingContext ParsingContext { get; private set; }

        internal MessageVariableValuePaser(ParsingContext parsingContext)
        {
            ParsingContext = parsingContext;
        }

        public void Parse(VariableValueDictionary variableValues, MessageEntityExt messageEntity, WarnMobileMessage mobileMessage)
        {
            // These are read before ParseMessageText overwrites messageEntity.Title and Content,
            // so placeholder detection below sees the unreplaced text.
            string title = messageEntity.Title;
            string content = messageEntity.Content;
            ParseMessageText(variableValues, messageEntity);
            //解析手机消息变量
            if (mobileMessage != null)
            {
                // Only variables whose key appears in the original text are kept, e.g. title
                // "Order {No} overdue" keeps only {No} for the mobile title.
                VariableValueDictionary titleVariableValuesContainsVariables = GetContainsVariables(variableValues, title);
                VariableValueDictionary ContentVariableValuesContainsVariables = GetContainsVariables(variableValues, content);
                AddWarnMobileMessageVariable(titleVariableValuesContainsVariables, mobileMessage, true);
                AddWarnMobileMessageVariable(ContentVariableValuesContainsVariables, mobileMessage, false);//必须包含{}
                // Styles are filled before the mobile text is replaced, and replacement uses the
                // method's default lcid.
                mobileMessage.Title = RepalceFieldValues(titleVariableValuesContainsVariables, mobileMessage.Title);
                mobileMessage.Content = RepalceFieldValues(ContentVariableValuesContainsVariables, mobileMessage.Content);
            }
        }

        private void ParseMessageText(VariableValueDictionary variableValues, MessageEntityExt messageEntity)
        {
            string title = messageEntity.Title;
            string content = messageEntity.Content;


            LocaleValue title_L = messageEntity.Title_L;
            LocaleValue content_L = messageEntity.Content_L;
            // Plain title and content use the LocaleValue's explicit string conversion. Localized
            // texts get per-language replacement through WarnUtils.ReplaceLocaleValue.
            foreach (KeyValuePair<string, string> variableValue in variableValues)
            {
                string key = variableValue.Key as string;
                var value = variableValues.GetObjectValue(variableValue.Key);
                if (value is LocaleValue)
                {
                    LocaleValue sysLocaleValue = value as LocaleValue;
                    content = content.Replace(key, (string)sysLocaleValue);
                    title = title.Replace(key, (string)sysLocaleValue);
                    if (title_L != null)
                    {
                        WarnUtils.ReplaceLocaleValue(title_L, key, sysLocaleValue);
                    }
                    if (content_L != null)
                    {
                        WarnUtils.ReplaceLocaleValue(content_L, key, sysLocaleValue);
                    }
                }
                else
                {
                    // A value that is neither LocaleValue nor string becomes null here, and
                    // string.Replace with null removes the placeholder.
                    string stringValue = value as string;
                    content = content.Replace(key, stringValue);
                    title = title.Replace(key, stringValue);
                    if (title_L != null)
                    {
                        WarnUtils.ReplaceLocaleValue(title_L, key, stringValue);
                    }
                    if (content_L != null)
                    {
                        WarnUtils.ReplaceLocaleValue(content_L, key, stringValue);
                    }
                }
            }
            //更新消息的标题、内容
            messageEntity.MessageEntity.Title = title;
            // The wrapped entity and the wrapper both receive the same replaced text.
            messageEntity.MessageEntity.Content = content;

            //更新展示和便于分析的多语言
            messageEntity.Title = title;
            messageEntity.Content = content;
        }

        private VariableValueDictionary GetContainsVariables(VariableValueDictionary variableValues, string formatStr)
        {
            VariableValueDictionary containsVariables = new VariableValueDictionary();
            foreach (KeyValuePair<string, string> variableValue in variableValues)
            {
                // String.Contains is an ordinal, case-sensitive substring test.
                if (formatStr.Contains(variableValue.Key))
                {
                    containsVariables[variableValue.Key] = variableValues.GetValue(variableValue.Key);
                }
            }
            return containsVariables;
        }

        private string RepalceFieldValues(VariableValueDictionary variableValues, string formatStr, int lcid = 2052)
        {
            string reuslt = formatStr;
            foreach (KeyValuePair<string, string> variableValue in variableValues)
            {
                // Keys are replaced one after another, so text from an earlier value that contains
                // a later key is replaced as well.
                string value = variableValues.GetValue(variableValue.Key, lcid);
                reuslt = reuslt.Replace(variableValue.Key, value);
            }

            return reuslt;
        }

        private void AddWarnMobileMessageVariable(VariableValueDictionary variableValues, WarnMobileMessage mobileMessage, bool isTitle)
        {
            foreach (KeyValuePair<string, string> variableValue in variableValues)
            {
                // The isTitle flag is passed through so title and content styles stay separate.
                AddWarnMobileMessageStyle(mobileMessage, variableValue.Key, variableValues[variableValue.Key].ToString(), isTitle);
            }
        }

        internal static void AddWarnMobileMessageStyle(WarnMobileMessage mobileMessage,string key, string value, bool isTitle)
        {
            if (mobileMessage == null)
                return;
            // An existing style matches on both key and title flag. Value keeps the raw text and
            // DisplayValue gets the formatted form.
            var style = mobileMessage.Styles.FirstOrDefault(x => x.Key == key && x.IsTitle == isTitle);
            value = value ?? "";
            if (style != null)
            {
                style.Value = value;
                // Formatting applies only when parsing succeeds; otherwise the raw text is shown.
                // Parsing and "{0:n}" follow the current culture, e.g. "1234.5" as Money becomes
                // "1,234.50" where commas group digits.
                switch (style.VariableType)
                {
                    case "Money":
                        double moneyValue;
                        if (double.TryParse(value, out moneyValue))
                        {
                            value = string.Format("{0:n}", moneyValue);
                        }
                        break;
                    case "ShortDateTime":
                        DateTime shortDateValue;
                        if (DateTime.TryParse(value, out shortDateValue))
                        {
                            value = shortDateValue.ToString("yyyy-MM-dd");
                        }
                        break;
                    case "LongDateTime":
                        DateTime longDateValue;
                        if (DateTime.TryParse(value, out longDateValue))
                        {
                            value = longDateValue.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        break;
                }
                style.DisplayValue = value;
            }
            else if (mobileMessage.IsMobileStyleByAppSelf)
            {
                style = new WarnMobileMessageStyle
                {
                    Key = key,
                    IsTitle = isTitle,
                    Value = value,
                    DisplayValue = value
                };
                if (!mobileMessage.Styles.Exists(x => x.Key == style.Key && x.Value == style.Value))
                {
                    mobileMessage.Styles.Add(style);
                }
            }
        }
    }
}
