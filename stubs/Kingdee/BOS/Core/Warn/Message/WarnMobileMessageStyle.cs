// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMobileMessageStyle: one variable shown in a mobile alert.
namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMobileMessageStyle
    {
        public string Key { get; set; }

        public string Caption { get; set; }

        public string Value { get; set; }

        public string DisplayValue { get; set; }

        public string ForeColor { get; set; }

        public bool IsTitle { get; set; }

        public string VariableType { get; set; }

        public WarnMobileMessageStyle Clone()
        {
            return (WarnMobileMessageStyle)this.MemberwiseClone();
        }
    }
}
