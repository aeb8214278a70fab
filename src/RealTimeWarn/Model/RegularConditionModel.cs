namespace Kingdee.BOS.App.Core.RealTimeWarn.Model
{
    /// <summary>
    /// One condition line of a real-time alert rule, as stored in the condition's FilterSetting
    /// JSON: optional brackets (Left, Right), the field, the compare code, the value, and how it
    /// joins the next line (Logic 0 = and, 1 = or).
    /// </summary>
    public class RegularConditionModel
    {
        public string Left { get; set; }

        public string FieldName { get; set; }

        public string Compare { get; set; }

        public string Value { get; set; }

        public string Right { get; set; }

        public int Logic { get; set; }
    }
}
