// Stand-in for the platform's inner permission service (Kingdee.BOS.Contracts.IPermissionInnerService): the grant tables are
// not known here, so no form is authorised; an application's passport is stored in T_SEC_SIMPLEPASSPORT with a new secret.
namespace Kingdee.BOS.App.Services
{
    using System;
    using System.Collections.Generic;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Authentication;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.Permission;

    public class PermissionInnerService : IPermissionInnerService
    {
        public List<BusinessObject> GetAuthorisedObjectTypes(Context ctx, string permissionItemId)
        {
            return new List<BusinessObject>();
        }

        public void GenerateSimplePassportCertificate(Context ctx, SimplePassport passport)
        {
            DBUtils.Execute(ctx, "INSERT INTO T_SEC_SIMPLEPASSPORT (FAPPID, FAPPNAME, FDBID, FUSERNAME, FUSERID, FAPPSECRET, FFORBIDSTATUS, FVALIDITYTIME) "
                + "VALUES (@FAPPID, @FAPPNAME, @FDBID, @FUSERNAME, @FUSERID, @FAPPSECRET, 'A', 0)",
                new SqlParam("@FAPPID", KDDbType.String, passport.AppId),
                new SqlParam("@FAPPNAME", KDDbType.String, passport.AppName ?? string.Empty),
                new SqlParam("@FDBID", KDDbType.String, passport.DbId ?? string.Empty),
                new SqlParam("@FUSERNAME", KDDbType.String, passport.UserName ?? string.Empty),
                new SqlParam("@FUSERID", KDDbType.Int64, passport.UserId),
                new SqlParam("@FAPPSECRET", KDDbType.String, Guid.NewGuid().ToString("N")));
        }
    }
}
