/*
 * An ordered collection of ArticulationSheet<T> that can also carry an untyped DbList; the
 * parameterless constructor leaves DbList null until it is assigned.
 */
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.DataEntity;
using System.Collections;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    public class ArticulationSheetCollection<T> : System.Collections.ObjectModel.Collection<ArticulationSheet<T>> where T : IDbIdentifier<T>
    {
        public ArticulationSheetCollection(IList dbList)
        {
            this.DbList = dbList;
        }
        public ArticulationSheetCollection()
        {
        }
        public IList DbList { get; set; }
    }
}
