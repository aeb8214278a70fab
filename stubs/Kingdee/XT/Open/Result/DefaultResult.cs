// Stand-in for the platform's Kingdee.XT.Open.Result.DefaultResult: the mobile chat platform's answer to an account change, one entry an account.
using System.Collections.Generic;

namespace Kingdee.XT.Open.Result
{
    public class DefaultResult
    {
        public bool success { get; set; }

        public string error { get; set; }

        public string errorCode { get; set; }

        public List<MsgResult> data { get; set; }

        public class MsgResult
        {
            public string msgId { get; set; }

            public string msgCode { get; set; }

            public string msg { get; set; }
        }
    }

    public class DefaultResult<T>
    {
        public bool success { get; set; }

        public string error { get; set; }

        public string errorCode { get; set; }

        public T data { get; set; }
    }
}
