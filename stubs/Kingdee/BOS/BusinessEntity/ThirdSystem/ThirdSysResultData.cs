// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.ThirdSysResultData<T>: a reply of the mobile platform's server.
namespace Kingdee.BOS.BusinessEntity.ThirdSystem
{
    public class ThirdSysResultData<T>
    {
        public bool success { get; set; }

        public T data { get; set; }
    }
}
