// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.Variableitems: one styled field of a light-app setting, as the setting page posts it (JSON).
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class Variableitems
    {
        public string id { get; set; }

        public int index { get; set; }

        public int fieldtype { get; set; }

        public string forecolor { get; set; }

        public string variabletype { get; set; }
    }
}
