// Stand-in for the platform's Kingdee.BOS.Core.RequestObject: one request of a batch; the batch hands all requests of one kind to one of them to answer together.
using System.Collections.Generic;

namespace Kingdee.BOS.Core
{
    public abstract class RequestObject
    {
        private object _result;

        public abstract void Submit(IEnumerable<RequestObject> requests, Context context);

        public void SetResult(object result)
        {
            this._result = result;
        }

        public object GetResult()
        {
            return this._result;
        }
    }
}
