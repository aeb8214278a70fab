// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PropertyCheckResult: the findings of a metadata check, the errors apart.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata
{
    public class PropertyCheckResult
    {
        public List<PropertyCheckResultRow> Rows { get; set; } = new List<PropertyCheckResultRow>();

        public List<PropertyCheckResultRow> ErrorRows { get; set; } = new List<PropertyCheckResultRow>();

        public void Add(PropertyCheckResultRow row)
        {
            this.Rows.Add(row);
            if (row.ResultType == PropertyCheckResultRow.CheckResultType.Error)
            {
                if (this.ErrorRows == null)
                {
                    this.ErrorRows = new List<PropertyCheckResultRow>();
                }
                this.ErrorRows.Add(row);
            }
        }
    }
}
