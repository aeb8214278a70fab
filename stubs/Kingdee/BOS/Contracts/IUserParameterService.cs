// Stand-in for the platform's Kingdee.BOS.Contracts.IUserParameterService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm.DataEntity;

    public interface IUserParameterService
    {
        bool Save(Context ctx, BusinessInfo info, DynamicObject obj, string parameterObjId, long userId, string sKey = "");
        string Save(Context ctx, BusinessInfo info, DynamicObject obj, string parameterObjId, string sId,long userId);
        bool Save(Context ctx, string parameterObjId, long userId, string xml, string sKey = "", bool bFormatXml = true);
        DynamicObject Load(Context ctx, BusinessInfo info, long userId, string parameterObjId, string sKey = "UserParameter");
        // Callers through the contract read a parameter's text with one to three arguments (all users: -1).
        string Load(Context ctx, string parameterObjId, long userId = -1, string sKey = "");
    }
}
