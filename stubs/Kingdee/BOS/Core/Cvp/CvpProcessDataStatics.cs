// Stand-in for the platform's Kingdee.BOS.Core.Cvp.CvpProcessDataStatics: data of the data protection (CVP) service.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Cvp
{
    [Serializable]
    public class CvpProcessDataStatics
    {
        public string FormId { get; set; }

        public int TotalDataCount { get; set; }

        public int ConsumingTime { get; set; }
    }
}
