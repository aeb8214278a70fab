// Stand-in for the platform's Kingdee.BOS.Apm.ApmConfig: performance monitoring, which is off here.
namespace Kingdee.BOS.Apm
{
    public class ApmConfig
    {
        // The monitoring settings of the current thread.
        [System.ThreadStatic]
        private static ApmConfig config;

        public static ApmConfig Config
        {
            get { return config; }
            set { config = value; }
        }

        public static bool IsOpenApm()
        {
            return false;
        }
    }
}
