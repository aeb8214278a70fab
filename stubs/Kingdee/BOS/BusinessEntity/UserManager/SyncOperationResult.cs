// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.SyncOperationResult: the cloud's answer on an upload of registered users.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class SyncOperationResult
    {
        public int errcode { get; set; }

        public string description_cn { get; set; }

        public SyncOperationData data { get; set; }

        // The answer data of an upload: the key to ask for its result with.
        public class SyncOperationData
        {
            public string key { get; set; }
        }
    }
}
