/*
 * Lets rows be grouped or deduplicated by their state path: the comparer calls
 * StateTrackerRow.EqualsStates and hashes with the cached StatesHashCode, which keeps the two
 * consistent. StateTrackerRowCollection is a collection of such rows with snapshot support, built
 * either over a given list or empty.
 */
using Kingdee.BOS.Orm.DataEntity;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    // 按状态路径比较状态跟踪行
    public sealed class StateTrackerRowEqualityComparer : IEqualityComparer<StateTrackerRow>
    {
        public bool Equals(StateTrackerRow x, StateTrackerRow y)
        {
            return StateTrackerRow.EqualsStates(x, y);
        }

        public int GetHashCode(StateTrackerRow obj)
        {
            return obj.StatesHashCode;
        }
    }

    // 状态跟踪行集合数据视图
    public class StateTrackerRowCollection : DataEntityCollectionWithSnapshot<StateTrackerRow>
    {
        public StateTrackerRowCollection(IList<StateTrackerRow> list)
            : base(null, list)
        {
        }

        public StateTrackerRowCollection()
        {
        }
    }
}
