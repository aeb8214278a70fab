// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnVeriableHelper: finds the {variable} tokens in an alert text.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.Core.Warn
{
    public static class WarnVeriableHelper
    {
        public static List<string> GetVeriableFiledsFromString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new List<string>();
            }
            return Regex.Matches(text, @"\{[^{}]+\}").Cast<Match>().Select(x => x.Value).ToList();
        }
    }
}
