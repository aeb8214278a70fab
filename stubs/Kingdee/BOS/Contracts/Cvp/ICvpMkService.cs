// Stand-in for the platform's Kingdee.BOS.Contracts.Cvp.ICvpMkService, a service contract of this library.
namespace Kingdee.BOS.Contracts.Cvp
{
    public interface ICvpMkService
    {
    }
}
