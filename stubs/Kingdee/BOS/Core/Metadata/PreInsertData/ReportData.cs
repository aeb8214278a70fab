// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.ReportData: a developer report's row (t_BOS_DevReport).
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class ReportData : AbstractPreInsertData
    {
        public string ReportId { get; set; }

        public string BillFormId { get; set; }

        public string SubSystemId { get; set; }

        public int UserDefine { get; set; }

        public int ReportType { get; set; }

        public long CreateId { get; set; }

        public string SelectedPage { get; set; }

        // Takes the columns of a t_BOS_DevReport row.
        public override void SetValue(DynamicObject row)
        {
            this.ReportId = Read(row, "FREPORTID");
            this.Id = this.ReportId;
            this.BillFormId = Read(row, "FBILLFORMID");
            this.SubSystemId = Read(row, "FSUBSYSTEMID");
            this.SelectedPage = Read(row, "FSELECTEDPAGE");
            this.UserDefine = ToInt(Read(row, "FUSERDEFINE"));
            this.ReportType = ToInt(Read(row, "FREPORTTYPE"));
            string creator = Read(row, "FCREATEID");
            this.CreateId = string.IsNullOrEmpty(creator) ? 0 : Convert.ToInt64(creator);
        }

        private static string Read(DynamicObject row, string name)
        {
            object value = row.DynamicObjectType.Properties.ContainsKey(name) ? row[name] : null;
            return value == null || value is DBNull ? null : Convert.ToString(value);
        }

        private static int ToInt(string value)
        {
            return string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
        }
    }
}
