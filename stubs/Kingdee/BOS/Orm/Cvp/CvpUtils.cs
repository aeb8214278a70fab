// Stand-in for the platform's Kingdee.BOS.Orm.Cvp.CvpUtils: the registered data protection providers. The platform's ciphers and hidden-string decoding are not reproduced: they throw.
using System;
using System.Collections.Concurrent;

namespace Kingdee.BOS.Orm.Cvp
{
    public static class CvpUtils
    {
        private static readonly ConcurrentDictionary<string, AbstractCvpProvider> Providers = new ConcurrentDictionary<string, AbstractCvpProvider>();

        public static bool StopUseCvp { get; set; }

        public static ConcurrentDictionary<string, AbstractCvpProvider> AllProviders
        {
            get { return Providers; }
        }

        public static string EnCvp(CvpSetting cvpSetting)
        {
            return GetProvider(cvpSetting).EnCvpInfo(cvpSetting);
        }

        public static string DeCvp(CvpSetting cvpSetting)
        {
            return GetProvider(cvpSetting).DeCvpInfo(cvpSetting);
        }

        public static T DeserializeFromBase64<T>(string text)
        {
            throw new NotSupportedException("stand-in: CvpUtils.DeserializeFromBase64");
        }

        public static string CvpMode1Wapper(string data, string key, byte[] iv)
        {
            throw new NotSupportedException("stand-in: CvpUtils.CvpMode1Wapper");
        }

        public static string CvpModeD1(string data, string key)
        {
            throw new NotSupportedException("stand-in: CvpUtils.CvpModeD1");
        }

        private static AbstractCvpProvider GetProvider(CvpSetting cvpSetting)
        {
            AbstractCvpProvider provider;
            if (cvpSetting == null || cvpSetting.CvpProviderId == null || !Providers.TryGetValue(cvpSetting.CvpProviderId, out provider))
            {
                throw new InvalidOperationException("No data protection provider is registered for this setting.");
            }
            return provider;
        }
    }
}
