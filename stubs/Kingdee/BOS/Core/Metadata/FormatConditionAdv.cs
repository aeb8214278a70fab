// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormatConditionAdv: a further condition of a list format rule, on a field.
namespace Kingdee.BOS.Core.Metadata
{
    public class FormatConditionAdv
    {
        public string Key { get; set; }
    }
}
