// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.OperationResult: the result of an operation over a list of bills.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class OperationResult : AbstractInteractionResult, IOperationResult
    {
        private readonly DynamicObject[] _dataEntities;

        private readonly int _startIndex;

        private Dictionary<object, int> _mapSuccessDataEnityIndex;

        public OperationResult()
            : this(new DynamicObject[0], 0)
        {
        }

        public OperationResult(IEnumerable<DynamicObject> dataEntities)
            : this(dataEntities, 0)
        {
        }

        public OperationResult(IEnumerable<DynamicObject> dataEntities, int startIndex)
        {
            this._dataEntities = dataEntities == null ? new DynamicObject[0] : dataEntities.ToArray();
            this._startIndex = startIndex;
            this.IsSuccess = true;
            this.IsShowMessage = true;
            this.OperateResult = new OperateResultCollection();
            this.ValidationErrors = new List<ValidationErrorInfo>();
        }

        public bool IsSuccess { get; set; }

        public bool IsShowMessage { get; set; }

        public string FormTitle { get; set; }

        public OperateResultCollection OperateResult { get; set; }

        public List<ValidationErrorInfo> ValidationErrors { get; set; }

        public IEnumerable<DynamicObject> SuccessDataEnity { get; set; }

        public CustomMessageModel CustomMessageModel { get; set; }

        // The bills the operation still works on: those no validation error points at.
        public IEnumerable<ExtendedDataEntity> Rows
        {
            get
            {
                HashSet<int> failed = new HashSet<int>((this.ValidationErrors ?? new List<ValidationErrorInfo>()).Select(e => e.DataEntityIndex));
                List<ExtendedDataEntity> rows = new List<ExtendedDataEntity>();
                for (int i = 0; i < this._dataEntities.Length; i++)
                {
                    if (!failed.Contains(this._startIndex + i))
                    {
                        rows.Add(new ExtendedDataEntity(this._dataEntities[i], this._startIndex + i, 0));
                    }
                }
                return rows;
            }
        }

        // Primary key value of each bill to its index in the list the operation was given; keys compare by their text, as callers
        // look up with the key itself or with its text.
        public Dictionary<object, int> MapSuccessDataEnityIndex
        {
            get
            {
                if (this._mapSuccessDataEnityIndex != null)
                {
                    return this._mapSuccessDataEnityIndex;
                }
                Dictionary<object, int> map = new Dictionary<object, int>(new KeyTextComparer());
                for (int i = 0; i < this._dataEntities.Length; i++)
                {
                    DynamicObject dataEntity = this._dataEntities[i];
                    if (dataEntity == null || dataEntity.DynamicObjectType.PrimaryKey == null)
                    {
                        continue;
                    }
                    object pk = dataEntity.DynamicObjectType.PrimaryKey.GetValue(dataEntity);
                    if (pk != null && !map.ContainsKey(pk))
                    {
                        map[pk] = this._startIndex + i;
                    }
                }
                return map;
            }
            set
            {
                this._mapSuccessDataEnityIndex = value;
            }
        }

        private class KeyTextComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return string.Equals(System.Convert.ToString(x), System.Convert.ToString(y));
            }

            public int GetHashCode(object obj)
            {
                return (System.Convert.ToString(obj) ?? string.Empty).GetHashCode();
            }
        }
    }
}
