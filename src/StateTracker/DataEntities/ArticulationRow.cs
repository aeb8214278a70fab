/*
 * Holds one articulation row: a composite key, an amount, and a collection of state identifiers
 * keyed by state name, with the row passed in as the collection's parent. Clone builds an
 * independent copy by cloning the key and each state's key. EqualsWithoutAmount compares two rows
 * by key and by their set of states, and it uses NullEquals to settle the null cases first.
 */
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Linq;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    // 衔接数据行
    [DataEntityType]
    public class ArticulationRow<T> where T : IDbIdentifier<T>
    {
        // 主编码标识
        [ComplexProperty]
        public T Id { get; set; }

        // 衔接科目状态标识
        private StateIdentifierCollection<T> _states;
        [CollectionProperty]
        public StateIdentifierCollection<T> States
        {
            get
            {
                return _states;
            }
        }

        // 衔接金额
        [SimpleProperty]
        public decimal Amount { get; set; }

        public ArticulationRow()
        {
            // The collection is created once here and the property has no setter, so callers fill
            // it rather than replace it.
            _states = new StateIdentifierCollection<T>(this);
        }

        public virtual ArticulationRow<T> Clone()
        {
            ArticulationRow<T> newRow = new ArticulationRow<T>();
            newRow.Id = Id.Clone();
            newRow.Amount = this.Amount;
            // Each state gets a new StateIdentifier with a cloned Id, so changing the copy's
            // states leaves this row's states untouched.
            foreach (StateIdentifier<T> item in States)
            {
                newRow.States.Add(new StateIdentifier<T>()
                {
                    Id = item.Id.Clone(),
                    State = item.State
                });
            }
            return newRow;
        }

        /// <summary>
        /// 判断两个衔接行数据科目，科目状态是否完全相同，不比较金额
        /// </summary>
        public static bool EqualsWithoutAmount<K>(ArticulationRow<K> x, ArticulationRow<K> y) where K : IDbIdentifier<K>
        {
            bool r;
            if (NullEquals(x, y, out r))
            {
                return r;
            }

            if (NullEquals(x.Id, y.Id, out r))
            {
                return r;
            }

            if (!x.Id.Equals(y.Id))
            {
                return false;
            }
            // Counts are compared first because the loop below only walks x, so this check is what
            // catches y holding more states.
            if (x.States.Count != y.States.Count)
            {
                return false;
            }

            StateIdentifier<K> ystate;
            foreach (StateIdentifier<K> state in x.States)
            {
                // States are matched by their State key, not by position, so order in the two
                // collections does not matter.
                if (!y.States.TryGetValue(state.State, out ystate))
                {
                    return false;
                }
                if (!state.Id.Equals(ystate.Id))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when nulls alone decide the comparison, with result holding the answer:
        /// both null means equal and one null means unequal. Otherwise it returns false, and the
        /// caller goes on comparing.
        /// </summary>
        private static bool NullEquals(object x, object y, out bool result)
        {
            if (x == null && y == null)
            {
                result = true;
                return true;
            }
            if (x == null || y == null)
            {
                result = false;
                return true;
            }
            result = false;
            return false;
        }
    }
}
