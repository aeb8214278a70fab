// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMobileMessage: the mobile form of an alert message.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMobileMessage
    {
        public WarnMobileMessage()
        {
            this.Styles = new List<WarnMobileMessageStyle>();
        }

        public WarnMobileMessage(IEnumerable<WarnMobileMessageStyle> styles)
        {
            this.Styles = (styles ?? Enumerable.Empty<WarnMobileMessageStyle>()).Select(x => x.Clone()).ToList();
        }

        public string Id { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public bool IsMobileStyleByAppSelf { get; set; }

        public List<WarnMobileMessageStyle> Styles { get; set; }

        public JSONObject ToJson()
        {
            JSONObject json = new JSONObject();
            json["id"] = this.Id;
            json["title"] = this.Title;
            json["content"] = this.Content;
            JSONArray styles = new JSONArray();
            foreach (WarnMobileMessageStyle style in this.Styles)
            {
                JSONObject item = new JSONObject();
                item["key"] = style.Key;
                item["caption"] = style.Caption;
                item["value"] = style.DisplayValue ?? style.Value;
                item["forecolor"] = style.ForeColor;
                item["istitle"] = style.IsTitle;
                item["variabletype"] = style.VariableType;
                styles.Add(item);
            }
            json["styles"] = styles;
            return json;
        }
    }
}
