using System;
using System.Threading;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.Messages;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Xunit;

// The stand-in data layer runs the code's SQL Server and KSQL forms on PostgreSQL: batches, catalogue names, parameters, readers and transactions.
public class DataLayerDialectTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void TheResendFlagIsClearedWhenTheQueuedWorkEnds()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_MOB_STDINTMSGLOG WHERE FID = 7101; DELETE FROM T_MOB_STDINTMSGLOGENTRY WHERE FID = 7101; DELETE FROM T_MOB_STDINTMSGLOGSUBENTRY WHERE FENTRYID = 7101;"
            + " DELETE FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'StaringResendThirdMSG';"
            + " INSERT INTO T_MOB_STDINTMSGLOG (FID, FMSGTIME, FMSGTYPE, FISSUCCESS, FMSGSOURCE) VALUES (7101, LOCALTIMESTAMP, '5', '0', 'x');"
            + " INSERT INTO T_MOB_STDINTMSGLOGENTRY (FENTRYID, FID, FPLATFORMTYPE, FRESULTCODE, FISSUCCESS) VALUES (7101, 7101, 'wx', -1, '0');"
            + " INSERT INTO T_MOB_STDINTMSGLOGSUBENTRY (FDETAILID, FENTRYID, FUSERID, FISSUCCESS) VALUES (7101, 7101, 1, '0');");
        Assert.True(new ThirdPlatformMsgResendService().ResendChangeTodoMessageByTimeLimit(ctx, 3).Successful);
        string flag = null;
        for (int i = 0; i < 50 && (flag == null || flag.Contains("\"isStarting\":true")); i++)
        {
            Thread.Sleep(100);
            flag = DBUtils.ExecuteScalar<string>(ctx, "SELECT FPARAMETERS FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'StaringResendThirdMSG'");
        }
        Assert.Contains("\"isStarting\":false", flag);
    }
}
