// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMessage: what one alert run produces and sends.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMessage
    {
        public WarnMessage()
        {
            this.MessageVariablies = new List<WarnMessageVeriable>();
            this.MessageEntityList = new List<WarnMessageItem>();
            this.WarnSolutionVariableValues = new Dictionary<string, string>();
            this.MobileStyles = new List<WarnMobileMessageStyle>();
            this.MapFields = new Dictionary<string, string>();
            this.UserWarnMessageCollection = new UserWarnMessageCollection();
            this.SendWarnMessageCollection = new SendWarnMessageCollection();
            this.SendLightAppMessageCollection = new SendLightAppMessageCollection();
            this.SendWarnCardMessageCollection = new SendWarnCardMessageCollection();
            this.SendDisplayWarnMessageCollection = new SendDisplayWarnMessageCollection();
        }

        public WarnMessageSetting MessageSetting { get; set; }

        public List<WarnMessageVeriable> MessageVariablies { get; set; }

        public List<WarnMessageItem> MessageEntityList { get; set; }

        public Dictionary<string, string> WarnSolutionVariableValues { get; set; }

        public Dictionary<string, string> MapFields { get; set; }

        public WarnObjectDataCollection WarnObjectDataCollection { get; set; }

        public DataTable WarnObjectSysReportData { get; set; }

        public DynamicObject[] WarnObjectDynamicObjects { get; set; }

        public UserWarnMessageCollection UserWarnMessageCollection { get; set; }

        public SendWarnMessageCollection SendWarnMessageCollection { get; set; }

        public SendLightAppMessageCollection SendLightAppMessageCollection { get; set; }

        public SendWarnCardMessageCollection SendWarnCardMessageCollection { get; set; }

        public SendDisplayWarnMessageCollection SendDisplayWarnMessageCollection { get; set; }

        public string MergeTileValue { get; set; }

        public LocaleValue FormatMergeTitle { get; set; }

        // The number of rows the plan's data source gave.
        public int WarnResulCount
        {
            get { return this.WarnObjectDataCollection == null ? 0 : this.WarnObjectDataCollection.Count; }
        }

        public int WarnResulBillCount { get; set; }

        public bool IsWarnDataEmpty
        {
            get { return this.WarnResulCount == 0; }
        }

        public string Note { get; set; }

        public bool IsSendMobileMessage { get; set; }

        public bool IsMobileStyleByAppSelf { get; set; }

        public List<WarnMobileMessageStyle> MobileStyles { get; set; }

        public string MobileTitle { get; set; }

        public string MobileContent { get; set; }

        public string MobilePubAcctCode { get; set; }

        public string MobilePubAcctPrivateKey { get; set; }

        public string MobileCustomLightAppUrl { get; set; }

        public string MobileServiceHost { get; set; }
    }
}
