// Stand-in for the platform's Kingdee.BOS.Core.Validation.ValidationErrorInfo: one validation error of a bill row.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Validation
{
    public class ValidationErrorInfo
    {
        public ValidationErrorInfo(string displayToFieldKey, string billPKID, int dataEntityIndex, int rowIndex, string id, string message, string title, ErrorLevel level = ErrorLevel.Error)
        {
            this.DisplayToFieldKey = displayToFieldKey;
            this.BillPKID = billPKID;
            this.DataEntityIndex = dataEntityIndex;
            this.RowIndex = rowIndex;
            this.Id = id;
            this.Message = message;
            this.Title = title;
            this.Level = level;
        }

        public ValidationErrorInfo(string displayToFieldKey, string billPKID, int dataEntityIndex, int rowIndex, string id, string message, string title, Dictionary<string, object> userDefinedErrorInfos, ErrorLevel level = ErrorLevel.Error)
            : this(displayToFieldKey, billPKID, dataEntityIndex, rowIndex, id, message, title, level)
        {
            this.UserDefinedErrorInfos = userDefinedErrorInfos;
        }

        public string DisplayToFieldKey { get; set; }

        public string BillPKID { get; set; }

        public int DataEntityIndex { get; set; }

        public int RowIndex { get; set; }

        public string Id { get; set; }

        public string Message { get; set; }

        public string Title { get; set; }

        public ErrorLevel Level { get; set; }

        public Dictionary<string, object> UserDefinedErrorInfos { get; set; }
    }
}
