/*
 * A collection of ArticulationRow<T> backed by a new list and tied to a parent object, which only
 * code in this assembly can create.
 */
using Kingdee.BOS.Collections.ObjectModel;
using Kingdee.BOS.Orm.DataEntity;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    public sealed class ArticulationRowCollection<T> : CollectionWithParent<ArticulationRow<T>> where T : IDbIdentifier<T>
    {
        internal ArticulationRowCollection(object parent) : base(new List<ArticulationRow<T>>(), parent) { }
    }
}
