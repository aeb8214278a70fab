// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.BillTypeSetting: the default note and report templates of a bill type.
namespace Kingdee.BOS.Core.NotePrint
{
    public class BillTypeSetting
    {
        public string BillTypeId { get; set; }

        public string NotePrintTemplateId { get; set; }

        public string WNReportTemplateId { get; set; }
    }
}
