using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IUserBehaviorService (experience plan, recent searches) and the DBService/SequenceReader ids it draws,
// as the host resolves and calls them, on the PostgreSQL database of host/App.config.
public class UserBehaviorTests
{
    private readonly Context ctx = Program.Start();

    private Tuple<int, string> LastPlan()
    {
        var rows = DBUtils.ExecuteDynamicObject(ctx, "SELECT FID, FAGREE FROM T_BAS_USERBEHAVIORPLAN ORDER BY FID DESC");
        return Tuple.Create(Convert.ToInt32(rows[0]["FID"]), Convert.ToString(rows[0]["FAGREE"]));
    }

    [Fact]
    public void ExperiencePlanChoicesAreAppendedUnderSequenceIdsAndIsAgreedIsOffWithoutTheSwitch()
    {
        Program.Call("IUserBehaviorService", "SaveUserExperiencePlan", new JArray(true));
        var first = LastPlan();
        Assert.Equal("1", first.Item2);

        Program.Call("IUserBehaviorService", "SaveUserExperiencePlan", new JArray(false));
        var second = LastPlan();
        Assert.True(second.Item1 > first.Item1);
        Assert.Equal("0", second.Item2);

        // SendUserBehaviorData is not set in the host's settings: the stored choice is not reported.
        Assert.False((bool)Program.Call("IUserBehaviorService", "IsAgreed", new JArray()));
    }

    [Fact]
    public void SequenceBlocksAreConsecutiveAndFollowEachOtherAndAnEmptyRequestIsRefused()
    {
        int[] block = (int[])Program.Call("IDBService", "GetSequenceInt32", new JArray("T_BAS_USERBEHAVIORPLAN", 3));
        Assert.Equal(new[] { block[0], block[0] + 1, block[0] + 2 }, block);
        int[] next = (int[])Program.Call("IDBService", "GetSequenceInt32", new JArray("T_BAS_USERBEHAVIORPLAN", 1));
        Assert.Equal(block[2] + 1, next[0]);

        var empty = Assert.Throws<TargetInvocationException>(() => Program.Call("IDBService", "GetSequenceInt32", new JArray("T_BAS_USERBEHAVIORPLAN", 0)));
        Assert.IsType<ArgumentOutOfRangeException>(empty.InnerException);
    }

    [Fact]
    public void AClickIsInsertedOnceThenDatedAgainAndTopSearchReadsOnlySourceTypeZeroOfTheUser()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USERLATELYSEARCH WHERE FUSERID = " + ctx.UserId);
        var service = new Kingdee.BOS.App.Core.K3BD.UserBehaviorService();
        var click = new UserSearchInfo { UserId = ctx.UserId, SourceType = 0, ConsoleDetailId = "t4_menu", FormId = "BD_A", SubSysId = "s1", TopClassId = "c1" };
        Assert.True(service.InsertUserClick(ctx, click).Successful);
        click.FormId = "BD_B";
        Assert.True(service.InsertUserClick(ctx, click).Successful);
        Assert.True(service.InsertUserClick(ctx, new UserSearchInfo { UserId = ctx.UserId, SourceType = 1, ConsoleDetailId = "t4_other", FormId = "BD_C" }).Successful);

        Assert.Equal(2, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_SEC_USERLATELYSEARCH WHERE FUSERID = " + ctx.UserId, 0));
        List<UserSearchInfo> top = service.GetTopSearch(ctx);
        UserSearchInfo only = Assert.Single(top);
        Assert.Equal("t4_menu", only.ConsoleDetailId);
        Assert.Equal("BD_B", only.FormId);
        Assert.Equal("c1", only.TopClassId);
        // The newest search comes first.
        DBUtils.Execute(ctx, "INSERT INTO T_SEC_USERLATELYSEARCH (FID, FCONSOLEDETAILID, FUSERID, FSEARCHDATE, FSOURCETYPE) VALUES ('t4n', 't4_new', " + ctx.UserId + ", now() + INTERVAL '1 day', 0)");
        Assert.Equal("t4_new", service.GetTopSearch(ctx)[0].ConsoleDetailId);
    }

    [Fact]
    public void DeleteSearchKeepsTheFortyNewestOfEachSourceGroup()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USERLATELYSEARCH WHERE FUSERID = 9404");
        for (int i = 0; i < 45; i++)
        {
            DBUtils.Execute(ctx, string.Format("INSERT INTO T_SEC_USERLATELYSEARCH (FID, FCONSOLEDETAILID, FUSERID, FSEARCHDATE, FSOURCETYPE) VALUES"
                + " ('t4a{0}', 'm{0}', 9404, TIMESTAMP '2026-01-01' + INTERVAL '{0} minutes', 0), ('t4b{0}', 'm{0}', 9404, TIMESTAMP '2026-01-01' + INTERVAL '{0} minutes', {1})", i, 1 + i % 2));
        }
        Assert.True(new Kingdee.BOS.App.Core.K3BD.UserBehaviorService().DeleteSearch(ctx).Successful);

        Assert.Equal(40, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_SEC_USERLATELYSEARCH WHERE FUSERID = 9404 AND FSOURCETYPE = 0", 0));
        Assert.Equal(40, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_SEC_USERLATELYSEARCH WHERE FUSERID = 9404 AND FSOURCETYPE <> 0", 0));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_SEC_USERLATELYSEARCH WHERE FUSERID = 9404 AND FCONSOLEDETAILID IN ('m0','m1','m2','m3','m4')", 0));
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USERLATELYSEARCH WHERE FUSERID = 9404");
    }
}
