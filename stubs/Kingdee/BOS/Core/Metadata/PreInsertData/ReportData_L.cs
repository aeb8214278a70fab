// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.ReportData_L: a developer report's name in one locale (t_BOS_DevReport_L).
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class ReportData_L : AbstractPreInsertData_L
    {
        public string PKID { get; set; }

        public string ReportId { get; set; }
    }
}
