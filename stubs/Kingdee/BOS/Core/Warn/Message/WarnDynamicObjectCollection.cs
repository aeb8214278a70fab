// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnDynamicObjectCollection: alert rows held as DynamicObjects.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnDynamicObjectCollection : WarnObjectDataCollection
    {
        public WarnDynamicObjectCollection(IEnumerable<DynamicObject> dynamicObjects)
        {
            this.DynamicObjects = (dynamicObjects ?? Enumerable.Empty<DynamicObject>()).ToArray();
        }

        public DynamicObject[] DynamicObjects { get; private set; }

        public override IEnumerable<WarnRowData> Rows
        {
            get { return this.DynamicObjects.Select(x => (WarnRowData)new WarnRowDynamicObject(x)); }
        }

        public override List<string> GetFields()
        {
            if (this.DynamicObjects.Length < 1)
            {
                return new List<string>();
            }
            return this.DynamicObjects[0].DynamicObjectType.Properties.Select(x => x.Name).ToList();
        }
    }
}
