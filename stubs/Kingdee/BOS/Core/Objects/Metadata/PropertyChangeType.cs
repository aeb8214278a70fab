// Stand-in for the platform's Kingdee.BOS.Core.Objects.Metadata.PropertyChangeType: which part of an element a metadata change touches.
namespace Kingdee.BOS.Core.Objects.Metadata
{
    public enum PropertyChangeType
    {
        MetaDataInfo = 0,
        ExecuteRule = 1,
        BusinessService = 2,
        Update = 3
    }
}
