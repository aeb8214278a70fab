// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpFieldInfo: a field whose values a data protection provider protects.
using System;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpFieldInfo
    {
        public string CvpKeyId { get; set; }

        public string FormId { get; set; }

        public string FieldKey { get; set; }

        public string TableName { get; set; }

        public string FieldName { get; set; }

        public bool IsEnable { get; set; }
    }
}
