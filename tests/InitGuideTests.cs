using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.InitImplementation;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.InitImplementation;
using Newtonsoft.Json.Linq;
using Xunit;

// IInitGuideService: the implementation guide's progress per organisation, as the host resolves and calls it.
public class InitGuideTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AGuideNewToAnOrganisationStartsAtZeroWithTheStepsOfTheFirstOrganisation()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_INITGUIDESTEP WHERE FGUIDEFORMID = 'G96901'; DELETE FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID = 'G96901';"
            + " INSERT INTO T_BAS_INITGUIDE (FID, FGUIDEFORMID, FSTATUS, FORGID) VALUES (96901, 'G96901', '1', 1);"
            + " INSERT INTO T_BAS_INITGUIDESTEP (FID, FGUIDEFORMID, FSTEPID, FSTATUS, FGUIDEID) VALUES (96901, 'G96901', 's1', '1', 96901), (96902, 'G96901', 's2', '1', 96901)");
        Assert.Equal("1", Program.Call("IInitGuideService", "GetGuideStatus", new JArray("G96901", 1)));
        Assert.Equal("0", Program.Call("IInitGuideService", "GetGuideStatus", new JArray("G96901", 2)));
        var service = new InitGuideService();
        List<InitGuideStepStatus> steps = service.GetGuideSteps(ctx, "G96901", 2);
        Assert.Equal(new[] { "s1", "s2" }, steps.Select(s => s.StepId).OrderBy(s => s));
        Assert.All(steps, s => Assert.Equal("0", s.Status));
        service.SetGuideStepStatus(ctx, "G96901", "s2", "1", 2);
        Assert.Equal("1", service.GetGuideSteps(ctx, "G96901", 2).Single(s => s.StepId == "s2").Status);
        Assert.Equal("1", service.GetGuideSteps(ctx, "G96901", 1).Single(s => s.StepId == "s1").Status);
        // A guide row with a blank status reads as "0" and gets no second row.
        DBUtils.Execute(ctx, "UPDATE T_BAS_INITGUIDE SET FSTATUS = '' WHERE FGUIDEFORMID = 'G96901' AND FORGID = 1");
        Assert.Equal("0", Program.Call("IInitGuideService", "GetGuideStatus", new JArray("G96901", 1)));
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_BAS_INITGUIDE WHERE FGUIDEFORMID = 'G96901' AND FORGID = 1", 0));
    }
}
