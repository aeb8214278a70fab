// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StateTracker.StateTrackerElement: a state tracker: its states, the links between them, and the data types of its rows.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.StateTracker
{
    public class StateTrackerElement : Element
    {
        public StateTrackerElement()
        {
            this.DbIdentifierType = new DbIdentifierType("DbIdentifier");
            this.StateTrackerDynamicObjectType = new StateTrackerRowType("StateTrackerRow");
            this.States = new BusinessStateCollection(this);
            this.Links = new StateLinkCollection(this);
        }

        private string _tableName;

        public string TableName
        {
            get { return _tableName; }
            set
            {
                _tableName = value;
                this.StateTrackerDynamicObjectType.Table.Alias = value;
            }
        }

        public string SnapshotTableName { get; set; }

        public BusinessStateCollection States { get; private set; }

        public StateLinkCollection Links { get; private set; }

        public DbIdentifierType DbIdentifierType { get; private set; }

        public StateTrackerRowType StateTrackerDynamicObjectType { get; private set; }

        private Kingdee.BOS.Core.BusinessFlow.SheetSnapshotType _sheetSnapshotType;

        // The type of the tracker's snapshots, in its snapshot table.
        public Kingdee.BOS.Core.BusinessFlow.SheetSnapshotType SheetSnapshotType
        {
            get
            {
                if (_sheetSnapshotType == null)
                {
                    _sheetSnapshotType = new Kingdee.BOS.Core.BusinessFlow.SheetSnapshotType(this.SnapshotTableName);
                }
                return _sheetSnapshotType;
            }
        }

        public DynamicObject CreateStateTrackerRow()
        {
            return (DynamicObject)this.StateTrackerDynamicObjectType.CreateInstance();
        }

        public StateLinkElement GetLinkByState(BusinessStateElement sourceState, BusinessStateElement targetState)
        {
            if (sourceState == null || targetState == null)
            {
                return null;
            }
            return this.Links.FirstOrDefault(l => l.SourceState != null && l.TargetState != null
                && l.SourceState.Key == sourceState.Key && l.TargetState.Key == targetState.Key);
        }

        // The state among the given ones that none of the others leads on from.
        public BusinessStateElement FindEndState(IEnumerable<string> stateKeys)
        {
            List<BusinessStateElement> states = stateKeys.Distinct().Select(k => this.States[k]).ToList();
            return states.FirstOrDefault(s => !s.GetAllNextStates().Keys.Any(k => states.Any(o => o.Key == k)))
                ?? states.LastOrDefault();
        }

        // The links of a tracker: a link read with its states named by key is tied to the tracker's own states.
        public class StateLinkCollection : Collection<StateLinkElement>
        {
            private readonly StateTrackerElement _owner;

            public StateLinkCollection(StateTrackerElement owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, StateLinkElement item)
            {
                if (item.SourceState != null && _owner.States.Contains(item.SourceState.Key))
                {
                    item.SourceState = _owner.States[item.SourceState.Key];
                }
                if (item.TargetState != null && _owner.States.Contains(item.TargetState.Key))
                {
                    item.TargetState = _owner.States[item.TargetState.Key];
                }
                base.InsertItem(index, item);
            }
        }

        public class BusinessStateCollection : KeyedCollection<string, BusinessStateElement>
        {
            private readonly StateTrackerElement _owner;

            public BusinessStateCollection(StateTrackerElement owner)
            {
                _owner = owner;
            }

            protected override string GetKeyForItem(BusinessStateElement item)
            {
                return item.Key;
            }

            protected override void InsertItem(int index, BusinessStateElement item)
            {
                item.Parent = _owner;
                item.StateProperty = _owner.StateTrackerDynamicObjectType.RegisterState(item.Key, _owner.DbIdentifierType);
                base.InsertItem(index, item);
            }
        }
    }
}
