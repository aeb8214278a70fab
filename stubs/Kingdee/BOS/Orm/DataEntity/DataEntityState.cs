// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DataEntityState: whether an entity came from the database and which properties changed since.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DataEntityState
    {
        private readonly DataEntityBase _owner;
        private readonly HashSet<DynamicProperty> _dirty = new HashSet<DynamicProperty>();
        private PkSnapshotSet _pkSnapshotSet;

        public DataEntityState(DataEntityBase owner)
        {
            _owner = owner;
        }

        public bool FromDatabase { get; set; }

        public PkSnapshotSet PkSnapshotSet
        {
            get
            {
                if (_pkSnapshotSet == null)
                {
                    _pkSnapshotSet = new PkSnapshotSet();
                }
                return _pkSnapshotSet;
            }
            set { _pkSnapshotSet = value; }
        }

        public bool DataEntityDirty
        {
            get { return _dirty.Count > 0; }
        }

        public void SetDirty(bool value)
        {
            _dirty.Clear();
            DynamicObject obj = _owner as DynamicObject;
            if (value && obj != null)
            {
                foreach (DynamicProperty property in obj.DynamicObjectType.Properties)
                {
                    _dirty.Add(property);
                }
            }
        }

        public void SetDirty(DynamicProperty property, bool value)
        {
            if (value)
            {
                _dirty.Add(property);
            }
            else
            {
                _dirty.Remove(property);
            }
        }

        public IEnumerable<IDataEntityProperty> GetDirtyProperties()
        {
            return GetDirtyProperties(false);
        }

        public IEnumerable<IDataEntityProperty> GetDirtyProperties(bool includehasDefault)
        {
            DynamicObject obj = _owner as DynamicObject;
            if (obj == null)
            {
                return Enumerable.Empty<IDataEntityProperty>();
            }
            return obj.DynamicObjectType.Properties
                .Where(p => _dirty.Contains(p) || (includehasDefault && p.DefaultValue != null))
                .Cast<IDataEntityProperty>().ToList();
        }
    }
}
