// Stand-in for the platform's Kingdee.BOS.Contracts.LaiJie100.ILianJie100Service, a service contract of this library.
namespace Kingdee.BOS.Contracts.LaiJie100
{
    public interface ILianJie100Service
    {
    }
}
