// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpActivateResult: data of the data protection (CVP) service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpActivateResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
