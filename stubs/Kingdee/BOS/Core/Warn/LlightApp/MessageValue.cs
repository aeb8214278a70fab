// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.MessageValue: one shown value of a light-app alert message.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class MessageValue
    {
        public int Number { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string Color { get; set; }

        public string Style { get; set; }
    }
}
