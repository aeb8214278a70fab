// Stand-in for the platform's Kingdee.BOS.KDConfiguration: the server's settings, read from the appSettings of the
// running program's config file (e.g. host/App.config), each under its property's name; unset ones take their type's default,
// and an unset text setting answers an empty string, as the platform's configuration does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Kingdee.BOS
{
    public class KDConfiguration
    {
        public const string UploadWhiteList_AppSetting = "UploadWhiteList";

        public static KDConfiguration Current { get; } = new KDConfiguration();

        public Configuration CommonConfiguration
        {
            get { return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None); }
        }

        // Read from this domain's configuration file: under Mono a web request reloads ConfigurationManager's settings from the
        // process's own program, which in a test runner is not the tests' file.
        private static readonly Lazy<Configuration> Settings = new Lazy<Configuration>(() => ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None));

        internal static KeyValueConfigurationCollection AppSettings
        {
            get { return Settings.Value.AppSettings.Settings; }
        }

        public static string GetValue(string key)
        {
            return AppSettings[key]?.Value;
        }

        public string GetAppSettingItemValue(string key)
        {
            return GetValue(key);
        }

        // The host's config file has no metadata provider section: none are configured.
        public IEnumerable<KeyValuePairElement> GetAllMetadataProviders()
        {
            return new KeyValuePairElement[0];
        }

        private static T Get<T>(T defaultValue = default(T), [CallerMemberName] string key = null)
        {
            string text = GetValue(key);
            if (string.IsNullOrWhiteSpace(text))
            {
                return defaultValue == null && typeof(T) == typeof(string) ? (T)(object)string.Empty : defaultValue;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, text.Trim());
        }

        public bool IsManagementSite { get { return Get<bool>(); } }

        public bool IsApplicationInitialization { get { return Get<bool>(); } }

        public int ApplicationInitializationMaxNumber { get { return Get<int>(); } }

        public bool IsStartWriteDebugLog { get { return Get<bool>(); } }

        // Whether services write their detailed information log.
        public bool OpenLogModel { get { return Get<bool>(); } }

        public bool IsEnableParallelExtendMetaData { get { return Get<bool>(); } }

        public bool IsLookupSearchUseWith { get { return Get<bool>(); } }

        public bool IsEnableCvpMk { get { return Get<bool>(); } }

        public bool IsDisablePreInsertExport { get { return Get<bool>(); } }

        public bool IsDisabledExport2052Xml { get { return Get<bool>(); } }

        public bool IsEnabelBFDataUpgrade { get { return Get<bool>(); } }

        public bool IsNoticeUpdateCache { get { return Get<bool>(); } }

        public bool IsAddNewRegUser { get { return Get<bool>(); } }

        public bool IgnoreOracleNLSCOMP { get { return Get<bool>(); } }

        public bool BatchControlFlex { get { return Get<bool>(); } }

        public bool SendUserBehaviorData { get { return Get<bool>(); } }

        public int ExportParalleNumber { get { return Get<int>(); } }

        public int EncryptKeyLocationType { get { return Get<int>(); } }

        public int AllowedSendMsgCount { get { return Get<int>(); } }

        public int NetCtrlClearOnLineHour { get { return Get<int>(); } }

        public int NetCtrlClearOffLineHour { get { return Get<int>(); } }

        public int MQExecuteWaitTime { get { return Get<int>(); } }

        public long SimplePasswordRetainLength { get { return Get<long>(); } }

        public string CurrentSiteUrl { get { return Get<string>(); } }

        public string ManagementSiteUrl { get { return Get<string>(); } }

        public string LicManagementSiteUrl { get { return Get<string>(); } }

        public string ComputeSiteUrl { get { return Get<string>(); } }

        public string BPSiteUrl { get { return Get<string>(); } }

        public string PrivacyPolicyVersion { get { return Get<string>(); } }

        public string DataIntelligenceService { get { return Get<string>(); } }

        public string VisualIdentityServiceHostUrl { get { return Get<string>(); } }

        public string AdvertisementUrl { get { return Get<string>(); } }

        public string InvoiceCloudAPIUrl { get { return Get<string>(); } }

        public string MCloudOpenAPI { get { return Get<string>(); } }

        public string IK3CloudGateWays { get { return Get<string>(); } }

        public string YungYingMsgAPIUrl { get { return Get<string>(); } }

        public string LightAppManagerAPI { get { return Get<string>(); } }

        public bool IsShowAllXTMessage { get { return Get<bool>(); } }

        public bool IsLogAllXTMessage { get { return Get<bool>(); } }

        public bool IsSendXTMsgByOldWay { get { return Get<bool>(); } }

        public bool IsUpdateYZJInfo { get { return Get<bool>(); } }

        public bool IsAllowMutilDCForYunZhiJia { get { return Get<bool>(); } }

        public string YunZhiJiaPathUrl { get { return Get<string>(); } }

        public string YunZhiJiaPubSendUrl { get { return Get<string>(); } }

        public string YunZhiJiaMsgStatusUrl { get { return Get<string>(); } }

        public string YunZhiJiaK3ClousPushUrl { get { return Get<string>(); } }

        public string YunZhiJiaCloudAppId { get { return Get<string>(); } }

        public string YzjNotifyChanelAppIds { get { return Get<string>(); } }

        public int YunZhiJiaMsgRetainLength { get { return Get<int>(); } }

        public int YunZhiJiaMsgClearTime { get { return Get<int>(); } }
    }
}
