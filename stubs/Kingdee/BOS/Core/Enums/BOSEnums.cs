// Stand-in for the platform's Kingdee.BOS.Core.Enums.BOSEnums: the platform's enumerations, nested in one class.
namespace Kingdee.BOS.Core.Enums
{
    public class BOSEnums
    {
        // A third-party mobile platform a user is bound to (XT: the chat platform's own map).
        public enum ThirdPlatformType
        {
            XT = 0
        }

        // A record's forbid status (FForbidStatus): A in use, B forbidden.
        public enum Enu_ForbidStatus
        {
            A = 0,
            B = 1
        }

        // A record's document status (FDocumentStatus): A created, B submitted, C audited, D re-audit, Z temporary.
        public enum Enu_XDocumentStatus
        {
            A = 0,
            B = 1,
            C = 2,
            D = 3,
            Z = 4
        }

        // Whether a report's temporary data is kept in tables or in views.
        public enum Enu_TempTableType
        {
            RealTable = 0,
            ViewTable = 1
        }

        // The kinds of developer report (t_BOS_DevReport.FREPORTTYPE); All asks for every kind.
        public enum Enu_DevReportType
        {
            All = 0,
            SalReport_Bill = 1,
            SalReport_Mutil = 2
        }

        // The places of the flags of a control's VisibleExt text.
        public enum Enu_VisibleExtIndex
        {
            Vis_IsPluginNotUseVis = 0
        }

        // The state of a robot message task (its FStatus).
        public enum Enu_RobotTaskStatus
        {
            Watting = 0,
            BFH_Prepare = 1,
            Doing = 2
        }

        // Where a console function shows (its FVisible).
        public enum Enum_ConsoleVisible
        {
            Enterprise = 1,
            OrgVisible = 2,
            Sqlserver = 3,
            OracleVisible = 4,
            KingDBVisible = 5
        }

        // How a flexible dimension's value shows; read by name or number from the platform configuration.
        public enum Enu_FlexDimFormatType
        {
        }

        // How a report column is summed.
        public enum Enu_SummaryType
        {
            COUNT = 0,
            SUM = 1,
            MAX = 2,
            MIN = 3,
            AVERAGE = 4
        }

        // The value kinds of a SQL report's keywords.
        public enum Enu_RptKeyWordValueType
        {
            STRING = 0,
            NUMBER = 1,
            INT = 2,
            DATE = 3,
            DATETIME = 4,
            TIME = 5
        }

        public enum Enu_ElementType
        {
            ElementType_MultipleMainBO = 100
        }

        // What a row of the form group job table asks: 0 add or modify, 1 delete.
        public enum FormGroupUpdateType
        {
            UPDATE = 0,
            DELETE = 1
        }

        // How a base data is shared among organisations (its type's FStrategyType).
        public enum Enu_BaseDataPolicyType
        {
            DistinguishOrg = 1,
            DistinguishEachOrg = 2,
            EnabledOrgPolicy = 3,
            MutilOrgPolicy = 4
        }

        public enum Enu_AllocateType
        {
            Allocate,
            CancelAllocate,
            Copy,
            Recovery
        }
    }
}
