// Stand-in for the platform's Kingdee.BOS.Contracts.IPermissionInnerService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts
{
    public interface IPermissionInnerService
    {
        // The forms on which the user holds that permission item.
        System.Collections.Generic.List<Kingdee.BOS.Core.Permission.BusinessObject> GetAuthorisedObjectTypes(Context ctx, string permissionItemId);

        // Creates the passport of an application, with a new secret.
        void GenerateSimplePassportCertificate(Context ctx, Kingdee.BOS.Authentication.SimplePassport passport);
    }
}
