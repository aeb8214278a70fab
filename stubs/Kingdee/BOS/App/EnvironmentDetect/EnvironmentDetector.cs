// Stand-in for the platform's Kingdee.BOS.App.EnvironmentDetect.EnvironmentDetector: the platform's database maintenance tool (SQL Server and Oracle only); not rebuilt here.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.EnvironmentDetect
{
    public class EnvironmentDetector
    {
        public EnvironmentDetector(DetectorContext context)
        {
            this.Context = context;
        }

        public DetectorContext Context { get; private set; }

        public void Repair(List<string> detectionItems)
        {
            throw new NotSupportedException("stand-in: EnvironmentDetector.Repair");
        }
    }
}
