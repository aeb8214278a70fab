// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.WarnAppSettingField: a field row of a light-app setting.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class WarnAppSettingField
    {
        public int Id { get; set; }

        public int LappsetId { get; set; }

        public string Field { get; set; }

        public int Butype { get; set; }

        public string key { get; set; }

        public LocaleValue Name { get; set; }

        public int Apptype { get; set; }
    }
}
