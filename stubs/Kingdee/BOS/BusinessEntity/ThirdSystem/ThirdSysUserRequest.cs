// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.ThirdSysUserRequest: a request for a user of a third-party platform.
namespace Kingdee.BOS.BusinessEntity.ThirdSystem
{
    public class ThirdSysUserRequest
    {
    }
}
