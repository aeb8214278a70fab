// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpActivateProcessPara: data of the data protection (CVP) service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpActivateProcessPara
    {
        public List<CvpActivateFieldItem> ActivateFieldItems { get; set; }

        public int StartRow { get; set; }

        public int Limit { get; set; }

        public bool IsFirst { get; set; }

        public bool IsFinished { get; set; }

        public bool IsCurrentFormFinished { get; set; }
    }
}
