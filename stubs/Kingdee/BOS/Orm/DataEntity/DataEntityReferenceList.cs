// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DataEntityReferenceList: the references to objects of one type, one a distinct id.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DataEntityReferenceList : KeyedCollection<string, DataEntityReference>
    {
        public DataEntityReferenceList(IDataEntityType dataEntityType)
            : base(StringComparer.Ordinal)
        {
            this.DataEntityType = dataEntityType;
        }

        public IDataEntityType DataEntityType { get; private set; }

        public DataEntityReference GetOrAdd(object oid)
        {
            string key = GetKeyForItem(new DataEntityReference(oid));
            if (!Contains(key))
            {
                Add(new DataEntityReference(oid));
            }
            return this[key];
        }

        protected override string GetKeyForItem(DataEntityReference item)
        {
            return Convert.ToString(item.Oid);
        }
    }
}
