/*
 * Wraps a dynamic object whose type is a StateTrackerRowType, exposing its row id, its amount and
 * one nested state object per business state. The indexer reads or overwrites a state, and
 * MarkIsInvalid and ClearStateValue change states in bulk; each of these clears the cached
 * StatesHashCode so it is recomputed on the next read. EqualsStates uses that hash as a quick
 * reject before comparing each state's CId, IsAudit and IsInvalid. CanDeleteRow decides from the
 * amount and from state validity whether the row may be removed.
 */
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    // 状态跟踪行数据视图
    public class StateTrackerRow : DynamicObjectView
    {
        private StateTrackerRowType _dt;

        public StateTrackerRow(DynamicObject obj) : base(obj)
        {
            // The cast requires the wrapped object's type to be a StateTrackerRowType, and every
            // accessor below goes through it.
            this._dt = (StateTrackerRowType)obj.DynamicObjectType;
        }

        // 行标识
        public int Id
        {
            get
            {
                // Convert.ToInt32 accepts any convertible numeric type for the stored id, whereas
                // Amount below needs a boxed decimal.
                return Convert.ToInt32(_dt.IdProperty.GetValue(this.DataEntity));
            }
            set
            {
                _dt.IdProperty.SetValue(this.DataEntity, value);
            }
        }

        // 金额
        public decimal Amount
        {
            get
            {
                return (decimal)_dt.AmountProperty.GetValue(this.DataEntity);
            }
            set
            {
                _dt.AmountProperty.SetValue(this.DataEntity, value);
            }
        }

        /// <summary>
        /// 当前状态标识
        /// </summary>
        public DbIdentifier CurrStateDbIdentifier { get; set; }

        // 通过状态访问状态标识
        public DbIdentifier this[BusinessStateElement state]
        {
            get
            {
                if (state == null)
                {
                    throw new ArgumentNullException("state");
                }
                DynamicObject value = (DynamicObject)state.StateProperty.GetValue(this.DataEntity);
                return new DbIdentifier(value);
            }
            set
            {
                // The cached hash is dropped before any change so that StatesHashCode cannot go
                // stale.
                _statesHashCodeCache = null;
                DynamicObject dataEntity = (DynamicObject)state.StateProperty.GetValue(this.DataEntity);
                // Assigning null resets every property of the nested state object to its default.
                // Otherwise each property is copied from the value's data entity, so the row keeps
                // its own object and receives only the values.
                if (value == null)
                {
                    foreach (DynamicProperty item in dataEntity.DynamicObjectType.Properties)
                    {
                        item.ResetValue(dataEntity);
                    }
                }
                else
                {
                    foreach (DynamicProperty dp in dataEntity.DynamicObjectType.Properties)
                    {
                        dp.SetValue(dataEntity, dp.GetValue(value.DataEntity));
                    }
                }
            }
        }

        // 创建副本，剔除行ID和金额
        public StateTrackerRow CloneWithoutIdAmount()
        {
            // The new row starts from the type's defaults, so Id and Amount stay unset and only
            // the state objects' properties are copied across.
            DynamicObject newRow = (DynamicObject)this._dt.CreateInstance();

            foreach (DynamicProperty topProp in this._dt.StatesProperties)
            {
                object target = topProp.GetValue(newRow);
                object source = topProp.GetValue(this.DataEntity);

                // Values are copied property by property into the new row's own state objects
                // instead of sharing the source's nested objects.
                foreach (IDataEntityProperty ip in ((IComplexProperty)topProp).ComplexPropertyType.Properties)
                {
                    ip.SetValue(target, ip.GetValue(source));
                }
            }

            return new StateTrackerRow(newRow);
        }

        // 标记状态标识无效
        public void MarkIsInvalid()
        {
            _statesHashCodeCache = null;
            foreach (DynamicProperty prop in this._dt.StatesProperties)
            {
                DbIdentifier stateVal = new DbIdentifier((DynamicObject)prop.GetValue(this.DataEntity));
                // Only states that hold a CId are marked; empty states stay as they were.
                if (!string.IsNullOrEmpty(stateVal.CId))
                {
                    stateVal.IsInvalid = 1;
                }
            }
        }

        // 清空行上指定状态标识的值
        public void ClearStateValue(IEnumerable<BusinessStateElement> states)
        {
            _statesHashCodeCache = null;
            foreach (BusinessStateElement se in states)
            {
                // Each listed state is emptied field by field (Id, TableId, CId, IsAudit and
                // IsInvalid), and states not listed keep their values.
                DbIdentifier stateVal = new DbIdentifier((DynamicObject)se.StateProperty.GetValue(this.DataEntity));
                stateVal.Id = "";
                stateVal.TableId = 0;
                stateVal.CId = null;
                stateVal.IsAudit = 0;
                stateVal.IsInvalid = 0;
            }
        }

        // 状态路径的哈希值
        private int? _statesHashCodeCache;
        public int StatesHashCode
        {
            get
            {
                // Computed once and then reused until a state is changed through this row.
                if (!_statesHashCodeCache.HasValue)
                {
                    _statesHashCodeCache = GetStatesHashCode();
                }

                return _statesHashCodeCache.Value;
            }
        }

        private int GetStatesHashCode()
        {
            int result = 0;
            foreach (DynamicProperty prop in this._dt.StatesProperties)
            {
                DbIdentifier stateVal = new DbIdentifier((DynamicObject)prop.GetValue((DynamicObject)this));
                if (!stateVal.IsEmpty)
                {
                    // XOR combines each non-empty state's property name, CId, audit flag and
                    // invalid flag. XOR does not depend on order, so rows with equal states always
                    // hash equal, but different rows may collide, which is why EqualsStates still
                    // compares the fields.
                    result = result
                        ^ prop.Name.GetHashCode()
                        ^ stateVal.CId.GetHashCode()
                        ^ stateVal.IsAudit.GetHashCode()
                        ^ stateVal.IsInvalid.GetHashCode();
                }
            }
            return result;
        }

        // 判断状态路径是否相同，不包括Id及Amount属性
        public static bool EqualsStates(StateTrackerRow x, StateTrackerRow y)
        {
            // Different hashes prove the states differ and skip the field comparison, while equal
            // hashes still need the loop below.
            if (x.StatesHashCode != y.StatesHashCode)
            {
                return false;
            }

            // Properties are taken from x's type only, so both rows are expected to share that
            // type.
            foreach (DynamicProperty prop in x._dt.StatesProperties)
            {
                DbIdentifier xStateVal = new DbIdentifier((DynamicObject)prop.GetValue(x.DataEntity));
                DbIdentifier yStateVal = new DbIdentifier((DynamicObject)prop.GetValue(y.DataEntity));

                if (xStateVal.CId != yStateVal.CId)
                {
                    return false;
                }
                if (xStateVal.IsAudit != yStateVal.IsAudit)
                {
                    return false;
                }
                if (xStateVal.IsInvalid != yStateVal.IsInvalid)
                {
                    return false;
                }
            }

            return true;
        }

        #region Override

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Columns are padded to fixed widths, 15 for the Id and 20 for the amount and each
            // state, so rows printed one under another line up; an empty state prints as blanks.
            sb.Append(this.Id.ToString().PadRight(15));
            sb.Append(this.Amount.ToString().PadRight(20));

            foreach (DynamicProperty prop in this._dt.StatesProperties)
            {
                DbIdentifier stateVal = new DbIdentifier((DynamicObject)prop.GetValue(this.DataEntity));
                if (stateVal.IsEmpty)
                {
                    sb.Append("".PadRight(20));
                }
                else
                {
                    sb.Append(stateVal.CId.PadRight(20));
                }
            }

            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// 启用此业务可以追踪的状态是否能删除此行
        /// </summary>
        /// <returns></returns>
        public bool CanDeleteRow()
        {
            //行的可追踪的状态下，单据体行金额为0随意删
            if (0 == this.Amount)
            {
                return true;
            }

            //单据体行的可追踪的状态下，有效状态行才阻止删除，无效状态行随意删
            foreach (DynamicProperty prop in this._dt.StatesProperties)
            {
                DbIdentifier stateVal = new DbIdentifier((DynamicObject)prop.GetValue(this.DataEntity));
                // A row with no non-empty states at all also falls through to true.
                if (!stateVal.IsEmpty && stateVal.IsInvalid == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
