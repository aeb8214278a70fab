using System;
using System.Collections.Generic;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;
using Newtonsoft.Json.Linq;
using Xunit;

// A bill tracker's own plug-ins (validation P3, business flow 26): the target form of tests/data/BOS_TestTracker.sql copied as T22_P3Tgt, its
// tracker registering RecordingPlugIn, which StateTrackerApply hands the tracker's events through its StateTrackerPlugInProxy.
public class StateTrackerPlugInTests
{
    private readonly Context ctx = Program.Start();

    public class RecordingPlugIn : AbstractStateTrackerPlugIn
    {
        public static readonly List<string> Events = new List<string>();
        public static bool Cancel;

        public override void BeforeStateTrackerApply(BeforeStateTrackerApplyEventArgs e)
        {
            Events.Add("Apply " + this.BusinessInfo.GetForm().Id + " " + this.DynamicObjects.Length);
            e.IsCancel = Cancel;
        }

        public override void BeforeCreateArticulationRow(BeforeCreateArticulationRowEventArgs e)
        {
            Events.Add("Row");
        }

        public override void BeforeCheckHighLimit(BeforeCanWritebackCheckEventArgs e)
        {
            Events.Add("HighLimit");
        }
    }

    public StateTrackerPlugInTests()
    {
        string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(StateTrackerPlugInTests).Assembly.CodeBase).LocalPath), "data");
        string sql = File.ReadAllText(Path.Combine(dir, "BOS_TestTracker.sql"));
        DBUtils.Execute(ctx, sql);
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T22_P3Tgt'; DELETE FROM T_META_TRACKERBILLTABLE WHERE FOBJECTTYPEID = 'T22_P3Tgt';"
            + sql.Substring(sql.IndexOf("INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestStTgt'"))
                .Split(new[] { "INSERT INTO T_META_OBJECTTYPE_L" }, StringSplitOptions.None)[0].Replace("BOS_TestStTgt", "T22_P3Tgt")
                .Replace("<WriteFieldKey>FQty</WriteFieldKey>", "<WriteFieldKey>FQty</WriteFieldKey><StateTrackerPlugins><PlugIn><Id>Rec</Id><ClassName>"
                    + typeof(RecordingPlugIn).AssemblyQualifiedName + "</ClassName></PlugIn></StateTrackerPlugins>")
            + " INSERT INTO T_META_TRACKERBILLTABLE (FTABLEID, FTABLENAME, FOBJECTTYPEID) VALUES (93415, 'T_TEST_STTGT', 'T22_P3Tgt'), (93416, 'T_TEST_STTGTENTRY', 'T22_P3Tgt');"
            + " DELETE FROM T_TEST_STTRACKER; DELETE FROM T_TEST_STSNAP; DELETE FROM T_TEST_STSRC WHERE FID = 93501; DELETE FROM T_TEST_STSRCENTRY WHERE FID = 93501;"
            + " INSERT INTO T_TEST_STSRC (FID, FBILLNO, FDOCUMENTSTATUS) VALUES (93501, 'STS1', 'C'); INSERT INTO T_TEST_STSRCENTRY (FENTRYID, FID, FSEQ, FQTY, FUNITID, FAUXUNITID) VALUES (93511, 93501, 1, 10, 93801, 93802)");
        Program.Call("IStateTrackerApplyService", "Save", JArray.Parse("[[{Id:93501,FEntity:[{Id:93511,FQty:10}]}],'BOS_TestStSrc']"));
    }

    [Fact]
    public void ATrackersPlugInsAreHandedItsEventsAndOneCancellingTheApplySkipsTheTracker()
    {
        string target = "[[{Id:93601,FEntity:[{Id:93611,FQty:4,FEntity_Link:[{STableId:93412,SId:93511,T1SState:'s1',T1Amount:4}]}]}],'T22_P3Tgt']";
        RecordingPlugIn.Events.Clear();
        RecordingPlugIn.Cancel = true;
        Program.Call("IStateTrackerApplyService", "Save", JArray.Parse(target));
        Assert.Equal(new[] { "Apply T22_P3Tgt 1" }, RecordingPlugIn.Events);
        Assert.Equal("10", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FAMOUNT::int::text, ' ') FROM T_TEST_STTRACKER", ""));
        RecordingPlugIn.Events.Clear();
        RecordingPlugIn.Cancel = false;
        Program.Call("IStateTrackerApplyService", "Save", JArray.Parse(target));
        Assert.Equal(new[] { "Apply T22_P3Tgt 1", "Row", "HighLimit" }, RecordingPlugIn.Events);
        Assert.Equal("4 6", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FAMOUNT::int::text, ' ' ORDER BY S2_CID) FROM T_TEST_STTRACKER", ""));
    }
}
