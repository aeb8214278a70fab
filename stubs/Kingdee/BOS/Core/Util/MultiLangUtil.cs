// Stand-in for the platform's Kingdee.BOS.Core.Util.MultiLangUtil: a text resource as a value in each of the given languages.
using System.Collections.Generic;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Core.Util
{
    public static class MultiLangUtil
    {
        public static LocaleValue LoadLanguageValue(IEnumerable<LanguageInfo> languages, string text, string resourceId, SubSystemType subSystem, params object[] args)
        {
            LocaleValue value = new LocaleValue();
            foreach (LanguageInfo language in languages ?? new List<LanguageInfo>())
            {
                value[language.LocaleId] = ResManager.LoadKDString(text, resourceId, subSystem, args);
            }
            return value;
        }

        public static LocaleValue LoadUseLanguageValue(Context ctx, string text, string resourceId, SubSystemType subSystem, params object[] args)
        {
            return LoadLanguageValue(ctx.UseLanguages, text, resourceId, subSystem, args);
        }
    }
}
