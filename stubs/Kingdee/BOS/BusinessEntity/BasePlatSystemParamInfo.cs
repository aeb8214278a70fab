// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BasePlatSystemParamInfo: the system parameters of the base platform.
namespace Kingdee.BOS.BusinessEntity
{
    public class BasePlatSystemParamInfo
    {
        public bool EnableForbiddenOrg { get; set; }

        public UserDefaultPic FUserPicType { get; set; }

        public bool CloseIndividuation { get; set; }

        public bool IsEnabledForbidOrgQuery { get; set; }

        public bool IsStartOnlyAdminLogin { get; set; }
    }
}
