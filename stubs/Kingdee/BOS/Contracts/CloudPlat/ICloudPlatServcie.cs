// Stand-in for the platform's Kingdee.BOS.Contracts.CloudPlat.ICloudPlatServcie, a service contract of this library.
namespace Kingdee.BOS.Contracts.CloudPlat
{
    public interface ICloudPlatServcie
    {
    }
}
