// Stand-in for the platform's Kingdee.BOS.Core.FormConst: fixed ids and names the services share.
namespace Kingdee.BOS.Core
{
    public static class FormConst
    {
        // The administrator's user id, as the library's own SQL names it (t_sec_user FUSERID 16394).
        public const long AdministratorID = 16394;

        // The column of an import sheet holding each row's number in the workbook.
        public const string ExcelRowIndex = "FExcelRowIndex";

        // The ids of the console sub-functions that only the administrator sees.
        public const string SubFunc_Organization = "SubFunc_Organization";

        public const string SubFunc_OrgRelation = "SubFunc_OrgRelation";

        public const string SubFunc_OrgFastOpen = "SubFunc_OrgFastOpen";

        // The names of the options that turn on the keyword checks of text values.
        public const string IsEnableSqlKeyCheck = "IsEnableSqlKeyCheck";

        public const string IsEnableScriptKeyCheck = "IsEnableScriptKeyCheck";

        // The organisation of the data centre itself.
        public const long DataCenterOrgID = 1;

        // Custom parameters of an opened form: its plug-ins and the permission item checked on opening.
        public const string PlugIns = "PlugIns";

        public const string PermissionItemId = "PermissionItemId";

        // The accounting book under which the templates of released book parameters are kept.
        public const long PreAcctBookID = 0;

        // The property of the mobile (XunTong) settings that turns maps off.
        public const string DisableMapOnMobile = "DisableMapOnMobile";

        // The name of the master id property of base data (the property the library reads as "msterID").
        public const string MASTER_ID = "msterID";

        // Sub-system ids of the system settings and of the management console's centres (this stand-in's own ids).
        public const string SubSystem_SysSetting = "SubSystem_SysSetting";

        public const string MC_PerformanceManagement = "MC_PerformanceManagement";

        public const string ML_BuildOnLine = "ML_BuildOnLine";

        public const string SubFunc_CloudClearService = "SubFunc_CloudClearService";

        public const string SubFunc_OrgChange = "SubFunc_OrgChange";

        public const string SubSystem_BussinessChange = "SubSystem_BussinessChange";

        public const string SubSystem_CloudService = "SubSystem_CloudService";

        public const string SubSystem_ConsoleSetting = "SubSystem_ConsoleSetting";

        public const string SubSystem_DataWiseServise = "SubSystem_DataWiseServise";

        public const string SubSystem_Initialize = "SubSystem_Initialize";

        public const string SubSystem_LogManage = "SubSystem_LogManage";

        public const string SubSystem_MessagePlatform = "SubSystem_MessagePlatform";

        public const string SubSystem_Need = "SubSystem_Need";

        public const string SubSystem_Warn = "SubSystem_Warn";

        public const string SubSystem_YDSZ = "SubSystem_YDSZ";

        public const string SubSystem_OrgManange = "SubSystem_OrgManange";

        public const string MC_DataCenter = "MC_DataCenter";

        public const string MC_HighAvailability = "MC_HighAvailability";

        public const string MC_LicenseManagement = "MC_LicenseManagement";

        public const string MC_MultilanguageCenter = "MC_MultilanguageCenter";

        public const string MC_HealthCenter = "MC_HealthCenter";

        public const string MC_CloudShisld = "MC_CloudShisld";

        public const string MC_ClusterCenter = "MC_ClusterCenter";

        // The form of fluid form settings (T_BAS_FLUIDSETS).
        public const string BOS_FLUIDFORMSETTINGS_ID = "BOS_FLUIDFORMSETTINGS";

        // The sub-system business flows are stored under.
        public const string BFSubSysId = "BF";
    }
}
