// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.AdvantageSetting: an advanced print setting: the template, printer and filter of the bills it applies to.
namespace Kingdee.BOS.Core.NotePrint
{
    public class AdvantageSetting
    {
        public string EtySortSql { get; set; }

        public string FilterString { get; set; }

        public string Printer { get; set; }

        public string TemplateId { get; set; }

        public bool EnableAdvantege { get; set; }

        public bool IsEconomizePaper { get; set; }

        public bool UsePaperInfo { get; set; }
    }
}
