// Stand-in for the platform's Kingdee.BOS.Core.BatchRequest: collects requests and answers them by kind in one go, so validators query the database once for many rows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core
{
    public class BatchRequest
    {
        private readonly List<RequestObject> _requests = new List<RequestObject>();

        // The function reads the request's result; it is set when the batch is submitted.
        public Func<object> RegisterRequest(RequestObject request)
        {
            this._requests.Add(request);
            return request.GetResult;
        }

        public void Submit(Context context)
        {
            List<RequestObject> pending = this._requests.ToList();
            this._requests.Clear();
            foreach (IGrouping<Type, RequestObject> group in pending.GroupBy(r => r.GetType()))
            {
                group.First().Submit(group.ToList(), context);
            }
        }
    }
}
