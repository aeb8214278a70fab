// Stand-in for the platform's Kingdee.BOS.Core.Metadata.DefaultValue: the default value worked out for a field.
namespace Kingdee.BOS.Core.Metadata
{
    public class DefaultValue
    {
        public object Value { get; set; }
    }
}
