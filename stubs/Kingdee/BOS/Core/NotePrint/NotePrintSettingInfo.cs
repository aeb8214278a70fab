// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.NotePrintSettingInfo: a form's note print settings: default templates by bill type, advanced settings, parameters.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.NotePrint
{
    public class NotePrintSettingInfo
    {
        public PrintType PrintType { get; set; }

        public bool IsNotShowDefault { get; set; }

        public List<BillTypeSetting> DefaultSetting { get; set; }

        public List<AdvantageSetting> NotePrintAdvancedSetting { get; set; }

        public ParameterSetting NotePrintParameterSetting { get; set; }

        public bool PrintFirstFilter
        {
            get { return this.NotePrintParameterSetting != null && this.NotePrintParameterSetting.PrintFirstFilter; }
        }
    }
}
