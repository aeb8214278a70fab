// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StateTracker.StateTrackerRowType: the data type of a tracker row: id, amount and one identifier per state.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.StateTracker
{
    public class StateTrackerRowType : DynamicObjectType
    {
        private readonly List<DynamicProperty> _statesProperties = new List<DynamicProperty>();

        public StateTrackerRowType(string name)
            : this(name, new DataEntityTypeAttribute { Alias = name })
        {
        }

        private StateTrackerRowType(string name, DataEntityTypeAttribute table)
            : base(name, null, null, DataEntityTypeFlag.Class, table)
        {
            this.Table = table;
            this.IdProperty = this.RegisterSimpleProperty("Id", typeof(int), 0, false, new SimplePropertyAttribute(true) { Alias = "FID" });
            this.AmountProperty = this.RegisterSimpleProperty("Amount", typeof(decimal), 0m, false, new SimplePropertyAttribute { Alias = "FAmount" });
        }

        // Names the tracker's table (its alias is set with the tracker's table name).
        public DataEntityTypeAttribute Table { get; private set; }

        public DynamicProperty IdProperty { get; private set; }

        public DynamicProperty AmountProperty { get; private set; }

        public IEnumerable<DynamicProperty> StatesProperties
        {
            get { return _statesProperties; }
        }

        public DynamicProperty RegisterState(string key, DbIdentifierType stateType)
        {
            DynamicProperty property = this.RegisterComplexProperty(key, stateType);
            _statesProperties.Add(property);
            return property;
        }
    }
}
