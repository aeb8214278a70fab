// Stand-in for the platform's data-centre service of the new deployment (Kingdee.BOS.Contracts.IDCNewService): deployed on premise.
namespace Kingdee.BOS.App.Services
{
    using Kingdee.BOS.Contracts;

    public class DCNewService : IDCNewService
    {
        public bool IsPublicCloud()
        {
            return false;
        }
    }
}
