/*
 * Holds one process-wide DCMessageQueueContainer, built once in the static constructor. The
 * container is a DataCenterContainer typed to MemoryWarnMessageQueue, and Instance returns that
 * same object on every call.
 */
using Kingdee.BOS.DataCenterContainer;
using Kingdee.BOS.App.Core.RealTimeWarn.MQ;
using Kingdee.BOS.Orm;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Container
{
    public class DCMessageQueueContainer : DataCenterContainer<MemoryWarnMessageQueue>
    {
        private static DCMessageQueueContainer _instance;

        public static DCMessageQueueContainer Instance
        {
            get
            {
                return _instance;
            }
        }

        static DCMessageQueueContainer()
        {
            _instance = new DCMessageQueueContainer();
        }
    }
}
