// Stand-in for the platform's Kingdee.BOS.Core.BusinessChart.BusinessChart: a business chart's settings (BOS_BusinessChart) with the fields of
// its data source form they name.
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessChart
{
    public class BusinessChart
    {
        public BusinessChart(DynamicObject businessChartObj, FormMetadata formMetadata, Context ctx)
        {
            this.BusinessChartObj = businessChartObj;
            BusinessInfo info = formMetadata.BusinessInfo;
            this.XField = GetField(info, businessChartObj, "FXFIELDKEY");
            this.YField = GetField(info, businessChartObj, "FYFIELDKEY");
            this.GatherStatusField = GetField(info, businessChartObj, "FGATHERSTATUSFIELDKEY") as BillStatusField;
            this.GatherTimeField = GetField(info, businessChartObj, "FGATHERTIMEFIELDKEY");
            this.Style = Convert.ToString(Read(businessChartObj, "FCHARTTYPE"));
            this.GatherType = Convert.ToString(Read(businessChartObj, "FGATHERTYPE"));
            this.DisplayIndex = Convert.ToInt32(Read(businessChartObj, "FSEQ") ?? 0);
            this.XTitle = this.XField == null ? string.Empty : (string)this.XField.Name;
            this.YTitle = this.YField == null ? string.Empty : (string)this.YField.Name;
        }

        public DynamicObject BusinessChartObj { get; private set; }

        public Field XField { get; private set; }

        public Field YField { get; private set; }

        public BillStatusField GatherStatusField { get; private set; }

        public Field GatherTimeField { get; private set; }

        // The chart type ("2" a pie, "3" one series an x value).
        public string Style { get; private set; }

        // "0" totals by x value; otherwise the y values are gathered by month or by status.
        public string GatherType { get; private set; }

        public int DisplayIndex { get; private set; }

        public string XTitle { get; private set; }

        public string YTitle { get; private set; }

        public bool IsGatherByMonth
        {
            get { return this.GatherType != "0" && this.GatherTimeField != null; }
        }

        public bool IsGatherByStatus
        {
            get { return this.GatherType != "0" && !this.IsGatherByMonth && this.GatherStatusField != null; }
        }

        private static object Read(DynamicObject obj, string name)
        {
            return obj != null && obj.Contains(name) ? obj[name] : null;
        }

        private static Field GetField(BusinessInfo info, DynamicObject obj, string name)
        {
            string key = Convert.ToString(Read(obj, name));
            return string.IsNullOrWhiteSpace(key) ? null : info.GetField(key);
        }
    }
}
