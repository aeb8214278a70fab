// Stand-in for the platform's Kingdee.BOS.App.EnvironmentDetect.DetectorContext: the databases an environment check runs on, and its settings.
using System.Collections.Generic;

namespace Kingdee.BOS.App.EnvironmentDetect
{
    public class DetectorContext
    {
        public List<DataBaseInfo> DataCenterInfos { get; set; } = new List<DataBaseInfo>();

        public Dictionary<string, object> Paramters { get; set; } = new Dictionary<string, object>();
    }
}
