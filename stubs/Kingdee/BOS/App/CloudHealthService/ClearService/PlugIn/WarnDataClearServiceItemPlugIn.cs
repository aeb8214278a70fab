// Stand-in for the platform's Kingdee.BOS.App.CloudHealthService.ClearService.PlugIn.WarnDataClearServiceItemPlugIn (assembly
// Kingdee.BOS.App.CloudHealthService, which the host resolves to this one): clears the alert history older than the item's
// FClearMonth months: run results and their details (live and backed up), merged messages and their inside messages.
using System;
using System.Collections.Generic;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.CloudHealthCenter.ClearService;

namespace Kingdee.BOS.App.CloudHealthService.ClearService.PlugIn
{
    public class WarnDataClearServiceItemPlugIn : IClearServiceItemPlugIn
    {
        private ClearItemInfo clearItemInfo;

        public bool IsRecordTaskRuninfo { get; set; }

        public void SetClearItemInfo(ClearItemInfo clearItemInfo)
        {
            this.clearItemInfo = clearItemInfo;
        }

        public void Run(ClearContext clearContext)
        {
            int months = Convert.ToInt32(this.clearItemInfo.Condition["FClearMonth"]);
            List<SqlParam> before = new List<SqlParam> { new SqlParam("@FDATE", KDDbType.DateTime, DateTime.Now.AddMonths(-months)) };
            foreach (string suffix in new[] { "", "BK" })
            {
                string results = "SELECT FEXECUTERESULTID FROM T_BAS_WARNEXECUTERESULT" + suffix + " WHERE FEXECUTESTARTTIME < @FDATE";
                DBUtils.Execute(clearContext.Context,
                    "DELETE FROM T_BAS_WARNEXECUTEDETAIL" + suffix + "_L WHERE FDETAILID IN (SELECT FDETAILID FROM T_BAS_WARNEXECUTEDETAIL" + suffix + " WHERE FEXECUTERESULTID IN (" + results + "));"
                    + " DELETE FROM T_BAS_WARNEXECUTEDETAIL" + suffix + " WHERE FEXECUTERESULTID IN (" + results + ");"
                    + " DELETE FROM T_BAS_WARNEXECUTERESULT" + suffix + "_L WHERE FEXECUTERESULTID IN (" + results + ");"
                    + " DELETE FROM T_BAS_WARNEXECUTERESULT" + suffix + " WHERE FEXECUTESTARTTIME < @FDATE", before);
            }
            string messages = "SELECT FMESSAGEID FROM T_BAS_WARNMERGEMESSAGE WHERE FCREATETIME < @FDATE";
            DBUtils.Execute(clearContext.Context,
                "DELETE FROM T_BAS_WARNINSIDEMESSAGE_L WHERE FID IN (SELECT FID FROM T_BAS_WARNINSIDEMESSAGE WHERE FMESSAGEID IN (" + messages + "));"
                + " DELETE FROM T_BAS_WARNINSIDEMESSAGE WHERE FMESSAGEID IN (" + messages + ");"
                + " DELETE FROM T_BAS_WARNMERGEMESSAGE_L WHERE FMESSAGEID IN (" + messages + ");"
                + " DELETE FROM T_BAS_WARNMERGEMESSAGE WHERE FCREATETIME < @FDATE", before);
        }
    }
}
