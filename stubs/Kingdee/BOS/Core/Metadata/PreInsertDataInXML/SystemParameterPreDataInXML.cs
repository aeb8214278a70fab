// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertDataInXML.SystemParameterPreDataInXML: a system parameter row carried in a pre-insert XML script.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.PreInsertDataInXML
{
    public class SystemParameterPreDataInXML
    {
        // The organisation's number; empty for the data-centre level.
        public string OrgNumber { get; set; }

        public string ParameterObjID { get; set; }

        public string Parameters { get; set; }

        public long AcctBookID { get; set; }

        public string AcctPolicyNumber { get; set; }

        // Takes the columns of a T_BAS_SysParameter row read with its organisation and policy numbers.
        public void SetValue(DynamicObject row)
        {
            this.OrgNumber = Read(row, "FOrgNumber");
            this.Parameters = Read(row, "FParameters");
            this.ParameterObjID = Read(row, "FPARAMETEROBJID");
            this.AcctPolicyNumber = Read(row, "FAcctPolicyNumber");
            string book = Read(row, "FACCTBOOKID");
            this.AcctBookID = string.IsNullOrEmpty(book) ? 0 : Convert.ToInt64(book);
        }

        private static string Read(DynamicObject row, string name)
        {
            object value = row.DynamicObjectType.Properties.ContainsKey(name) ? row[name] : null;
            return value == null || value is DBNull ? null : Convert.ToString(value);
        }
    }
}
