// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.OperateResultCollection: the outcomes of an operation, one a bill.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class OperateResultCollection : List<OperateResult>
    {
        public OperateResultCollection()
        {
        }

        public OperateResultCollection(IEnumerable<OperateResult> results)
            : base(results)
        {
        }

        // A view over this list (the items are shared), for callers that work with a Collection.
        public static explicit operator System.Collections.ObjectModel.Collection<OperateResult>(OperateResultCollection results)
        {
            return results == null ? null : new System.Collections.ObjectModel.Collection<OperateResult>(results);
        }

        // Keys compare by their text, so a key read back from the database as another numeric type still matches.
        public OperateResult GetResultByPKValue(object pkValue)
        {
            string key = Convert.ToString(pkValue);
            return this.FirstOrDefault(r => Equals(r.PKValue, pkValue) || (r.PKValue != null && Convert.ToString(r.PKValue) == key));
        }
    }
}
