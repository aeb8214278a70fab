// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpActivateView: data of the data protection (CVP) service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpActivateView
    {
        public List<CvpInfo> CvpInfos { get; set; }

        public List<CvpActivateForm> Forms { get; set; }
    }
}
