/*
 * A keyed collection of state identifiers that looks items up by their State string, as the
 * TryGetValue calls in ArticulationRow rely on; it is built over an empty list with a parent
 * object.
 */
using Kingdee.BOS.Collections.ObjectModel;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    public class StateIdentifierCollection<T> : LazyKeyedCollection<string, StateIdentifier<T>>
    {
        public StateIdentifierCollection(object parent)
            : base(null, new List<StateIdentifier<T>>(), parent)
        {
        }

        protected override string GetKeyForItem(StateIdentifier<T> item)
        {
            return item.State;
        }
    }
}
