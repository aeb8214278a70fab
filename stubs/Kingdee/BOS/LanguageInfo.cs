// Stand-in for the platform's Kingdee.BOS.LanguageInfo: a language enabled in the data centre.
namespace Kingdee.BOS
{
    public class LanguageInfo
    {
        public LanguageInfo(int localeId, string localeName)
        {
            this.LocaleId = localeId;
            this.LocaleName = localeName;
        }

        public int LocaleId { get; set; }

        public string LocaleName { get; set; }
    }
}
