// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpActivateFieldItem: data of the data protection (CVP) service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpActivateFieldItem
    {
        public string Id { get; set; }

        public string FormId { get; set; }

        public LocaleValue FormName { get; set; }

        public string EntityKey { get; set; }

        public LocaleValue EntityName { get; set; }

        public string FieldKey { get; set; }

        public string FieldName { get; set; }

        public string FieldCaption { get; set; }

        public string TableName { get; set; }

        public string FCvpKeyId { get; set; }

        public bool IsActivate { get; set; }

        public bool IsRelField { get; set; }

        public bool IsLastBatch { get; set; }

        public bool IsNewLog { get; set; }

        public string LogId { get; set; }

        public string UpgradeFilter { get; set; }
    }
}
