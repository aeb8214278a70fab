// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.FilterScheme.FilterSchemePreData_L: a filter scheme's description in one locale (T_BAS_FILTERSCHEME_L).
using System;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.FilterScheme
{
    public class FilterSchemePreData_L : AbstractPreInsertData_L
    {
        public string PkId { get; set; }

        public string Description
        {
            get { return this.LocaleText("Description"); }
        }

        public override void SetValue(Orm.DataEntity.DynamicObject data)
        {
            base.SetValue(data);
            this.PkId = Guid.NewGuid().ToString();
        }
    }
}
