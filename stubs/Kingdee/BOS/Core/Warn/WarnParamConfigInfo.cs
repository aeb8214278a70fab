// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnParamConfigInfo: the alert system parameters (which database sends alert messages).
namespace Kingdee.BOS.Core.Warn
{
    public class WarnParamConfigInfo
    {
        public string Dbid { get; set; }

        public bool EnableSendMsg { get; set; }
    }
}
