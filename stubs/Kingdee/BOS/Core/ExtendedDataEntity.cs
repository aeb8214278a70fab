// Stand-in for the platform's Kingdee.BOS.Core.ExtendedDataEntity: a data row with its bill and row position and a bag of extra values.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core
{
    public struct ExtendedDataEntity
    {
        private Dictionary<string, object> _extends;

        public ExtendedDataEntity(DynamicObject dataEntity, int dataEntityIndex, int rowIndex)
            : this(dataEntity, dataEntityIndex, rowIndex, 0, string.Empty)
        {
        }

        public ExtendedDataEntity(DynamicObject dataEntity, int dataEntityIndex, int rowIndex, string billNo)
            : this(dataEntity, dataEntityIndex, rowIndex, 0, billNo)
        {
        }

        public ExtendedDataEntity(DynamicObject dataEntity, int dataEntityIndex, int rowIndex, int subRowIndex, string billNo)
        {
            this.DataEntity = dataEntity;
            this.DataEntityIndex = dataEntityIndex;
            this.RowIndex = rowIndex;
            this.SubRowIndex = subRowIndex;
            this.BillNo = billNo;
            this._extends = new Dictionary<string, object>();
        }

        public DynamicObject DataEntity { get; private set; }

        public int DataEntityIndex { get; private set; }

        public int RowIndex { get; private set; }

        public int SubRowIndex { get; private set; }

        public string BillNo { get; set; }

        // Extra values set on the row; a name not set reads the data entity's property of that name.
        public object this[string key]
        {
            get
            {
                object value;
                if (this._extends != null && this._extends.TryGetValue(key, out value))
                {
                    // A value left as a batch request's answer (Func<object>) is read as that answer.
                    return value is Func<object> ? ((Func<object>)value)() : value;
                }
                if (this.DataEntity != null && this.DataEntity.DynamicObjectType.Properties.ContainsKey(key))
                {
                    return this.DataEntity[key];
                }
                return null;
            }
            set
            {
                if (this._extends == null)
                {
                    this._extends = new Dictionary<string, object>();
                }
                this._extends[key] = value;
            }
        }
    }
}
