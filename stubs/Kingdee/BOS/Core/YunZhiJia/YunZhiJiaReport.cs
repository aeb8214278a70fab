// Stand-in for the platform's Kingdee.BOS.Core.YunZhiJia.YunZhiJiaReport: calls to the mobile report service, which no machine here reaches; every call answers unreachable.
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.BusinessEntity.YunZhiJia.Access;

namespace Kingdee.BOS.Core.YunZhiJia
{
    public static class YunZhiJiaReport
    {
        private const string Unreachable = "mobile report service unreachable";

        public static ReportResult<Token> GetToken(string dbId, YunZhiJiaReportConnInfo connInfo)
        {
            return new ReportResult<Token> { success = false, error = Unreachable };
        }

        public static ReportResult<string> SaveERPEnvironmentInfo(ERPEnvironmentInfo info, string token, string key)
        {
            return new ReportResult<string> { success = false, error = Unreachable };
        }

        public static ReportResult<string> SaveAcctInfo(ERPAcctInfoEntity info, string token, string key)
        {
            return new ReportResult<string> { success = false, error = Unreachable };
        }

        public static ReportResult<string> UpLoadBusinessData(Context ctx)
        {
            return new ReportResult<string> { success = false, error = Unreachable };
        }
    }
}
