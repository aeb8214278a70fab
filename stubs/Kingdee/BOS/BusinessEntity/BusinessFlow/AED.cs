// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.AED: the items added, edited (before, after) and deleted between two versions of business-flow data.
using System;
using Kingdee.BOS.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public sealed class AED<M>
    {
        public ForWriteList<M> AddList = new ForWriteList<M>();

        public ForWriteList<Tuple<M, M>> EditList = new ForWriteList<Tuple<M, M>>();

        public ForWriteList<M> DeleteList = new ForWriteList<M>();
    }
}
