// Stand-in for the platform's Kingdee.BOS.App.ServiceHelper: a service of this library by its contract.
namespace Kingdee.BOS.App
{
    using Kingdee.BOS.Contracts;

    public static class ServiceHelper
    {
        public static T GetService<T>()
        {
            return ServiceFactory.GetService<T>(null);
        }
    }
}
