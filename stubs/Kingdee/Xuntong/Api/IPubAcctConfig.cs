// Stand-in for the platform's Kingdee.Xuntong.Api.IPubAcctConfig: the settings the mobile chat platform's client works with.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.Xuntong.Api
{
    public interface IPubAcctConfig
    {
        DynamicObject XunTongSettingObject { get; set; }

        string GetKeyPath();

        string GetEID();

        string GetConnectServerURL();

        string GetConnectContentType();

        string GetLocalServerDir();

        bool GetScopeAllusersEnabled();

        bool GetScopeConflictIntersect();

        bool GetEnabled();

        int GetVersion();

        string GetYZJUrl();
    }
}
