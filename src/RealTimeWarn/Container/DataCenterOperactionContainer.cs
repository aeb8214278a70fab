/*
 * Holds one process-wide DataCenterOperactionContainer, built once in the static constructor. The
 * container is a DataCenterContainer of WarnOperactionContainer, and Instance always returns it.
 */
using Kingdee.BOS.DataCenterContainer;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Container
{
    public class DataCenterOperactionContainer : DataCenterContainer<WarnOperactionContainer>
    {
        private static DataCenterOperactionContainer _instance;

        public static DataCenterOperactionContainer Instance
        {
            get
            {
                return _instance;
            }
        }

        static DataCenterOperactionContainer()
        {
            _instance = new DataCenterOperactionContainer();
        }
    }
}
