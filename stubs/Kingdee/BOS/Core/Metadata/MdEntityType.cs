// Stand-in for the platform's Kingdee.BOS.Core.Metadata.MdEntityType: kinds of entity (values of Entity.EntityType) beside EntityElement.EntityType's.
namespace Kingdee.BOS.Core.Metadata
{
    public static class MdEntityType
    {
        // An entry that only shows another bill's rows.
        public const int BILLVIEWENTRYENTITYTYPEID = 5;
    }
}
