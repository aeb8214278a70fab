/*
 * Turns a bill number variable into a link to its bill. The constructor finds the entry
 * primary-key field name of the data source and builds the variable's tag. Format conversion
 * rewrites that tag in message templates. For each data row, GetLinkJson and GetLinkContent read
 * the bill number through the context's value reader, and the primary key from the row itself.
 * When the key field name is empty, or either value is not found, the base no-link result is
 * returned.
 */
using System;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn.MessageLink
{
    /// <summary>
    ///单据编号连接解释器  编码解析链接解释器 
    /// </summary>
    public class BillNoLinkParser : AbstractMessageLinkParser
    {
        public WarnVariableField BillNoField { get; set; }

        public string PKFiled { get; set; }

        public string Tag { get; set; }


        public BillNoLinkParser(ParsingContext parsingContext, WarnVariableField billNoField)
            : base(parsingContext)
        {
            BillNoField = billNoField;
            PKFiled = WarnParserHelper.GetEntryPkFieldName(this.ParsingContext.WarnDataSourceBusinessInfo);
            // Doubled braces are literal, so entity key fbillhead and field key FBillNo give
            // {FBILLHEAD.FBillNo}; only the entity key is upper-cased.
            Tag = string.Format("{{{0}.{1}}}", billNoField.FormField.EntityKey.ToUpperInvariant(), billNoField.FormField.Key);
        }

        public override bool IsLink
        {
            get { return true; }
        }

        public override string ConvertLinkContentFormat(string contentFomart)
        {
            return MessageLinkUtils.ReplaceContentFormatByLinkTag(contentFomart, this.Tag);
        }

        public override LocaleValue ConvertLinkContentFormat(LocaleValue contentFomart)
        {
            return MessageLinkUtils.ReplaceContentFormatByLinkTag(contentFomart, this.Tag);
        }

        public override JSONObject GetLinkJson(string contentFormat, WarnRowData warnRowData)
        {
            JSONObject json = new JSONObject();
            JSONObject linkJson = new JSONObject();
            // Without a primary-key field name the bill cannot be addressed, so an empty object is
            // returned, the same as the base default.
            if (string.IsNullOrEmpty(PKFiled))
            {
                return json;
            }
            object topContent=null;
            object rowPk=null;
            // Both values must be found. The row key becomes the link id and item key, and the
            // bill number becomes the display text.
            if (ParsingContext.VariableValueReader.TryGetValue(warnRowData, BillNoField,out topContent) && warnRowData.TryGetValue(PKFiled, out rowPk))
            {
                linkJson["Id"] = rowPk;
                linkJson["FormType"] = "Bill";
                // The form id comes from the data source metadata, so every link points to the
                // form the warn data was read from.
                linkJson["FormId"] = this.ParsingContext.WarnDataSourceMetadata.Id;
                return MessageLinkUtils.CreateLinkItem(rowPk.ToString(), topContent.ToString(), linkJson);
            }
            return base.GetLinkJson(contentFormat,warnRowData);
        }


        public override string GetLinkContent(string content, WarnRowData warnRowData)
        {
            if (!string.IsNullOrEmpty(PKFiled))
            {
                object topContent = null;
                object rowPk = null;
                if (ParsingContext.VariableValueReader.TryGetValue(warnRowData, BillNoField, out topContent) && warnRowData.TryGetValue(PKFiled, out rowPk))
                {
                    // The tag in the content is replaced with the bill number text through
                    // MessageLinkUtils.
                    return MessageLinkUtils.GetLinkContent(content, Tag, topContent.ToString());
                }
            }
            return base.GetLinkContent(content, warnRowData);
        }

        public override LocaleValue GetLinkContent(LocaleValue content, WarnRowData warnRowData)
        {
            if (!string.IsNullOrEmpty(PKFiled))
            {
                object topContent = null;
                object rowPk = null;
                // Same rule as the string overload, applied to localized content.
                if (ParsingContext.VariableValueReader.TryGetValue(warnRowData, BillNoField, out topContent) && warnRowData.TryGetValue(PKFiled, out rowPk))
                {
                    return MessageLinkUtils.GetLinkContent(content, Tag, topContent.ToString());
                }
            }
            return base.GetLinkContent(content, warnRowData);
        }
    }
}
