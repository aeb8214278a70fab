// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SystemElement.SubSystem: a sub-system read as a data object.
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.SystemElement
{
    public class SubSystem : DynamicObject
    {
        public SubSystem(DynamicObjectType dt)
            : base(dt)
        {
        }

        public LocaleValue Name
        {
            get { return this.DynamicObjectType.Properties.Contains("Name") ? this["Name"] as LocaleValue : null; }
        }
    }
}
