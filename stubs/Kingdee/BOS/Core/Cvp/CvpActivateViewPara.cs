// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpActivateViewPara: data of the data protection (CVP) service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpActivateViewPara
    {
        public bool IsShowOnlyUsed { get; set; }
    }
}
