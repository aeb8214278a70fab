
/*
 * Holds a merged title both as a plain string and as a LocaleValue.
 */
namespace Kingdee.BOS.App.Core.Warn.MergeTitle
{
    public class MergeTitleResult
    {
        public string Title { get; set; }

        public LocaleValue Title_L { get; set; }
    }
}
