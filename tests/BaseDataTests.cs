using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;
using Xunit;

// Base-data services: assistant-data code check, control-policy target organisations, uncommon characters, log backups.
public class BaseDataTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AssistantDataCodeIsTakenByAnotherEntryOfTheSameTypeOnly()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ASSISTANTDATAENTRY WHERE FENTRYID LIKE 't2-%';"
            + " INSERT INTO T_BAS_ASSISTANTDATAENTRY (FENTRYID, FID, FNUMBER) VALUES ('t2-e1', 't2-type', 'A01')");
        var type = new DynamicObjectType("BOS_ASSISTANTDATA_DETAIL");
        type.RegisterSimpleProperty("Id", typeof(string));
        type.RegisterSimpleProperty("Number", typeof(string));
        type.RegisterSimpleProperty("Fid_id", typeof(string));
        var entry = new DynamicObject(type);
        entry["Number"] = "A01";
        entry["Fid_id"] = "t2-type";
        var service = (AssistantDataService)Program.GetService("AssistantDataService", ctx);
        Assert.True(service.IsExistSameCode(ctx, entry));
        entry["Id"] = "t2-e1";
        entry.DataEntityState.FromDatabase = true;
        Assert.False(service.IsExistSameCode(ctx, entry));
        entry["Fid_id"] = "t2-other";
        entry["Id"] = "t2-e2";
        Assert.False(service.IsExistSameCode(ctx, entry));
    }

    [Fact]
    public void AssistantDataTypeWithoutIdIsInsertedWithItsEntries()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ASSISTANTDATAENTRY_L WHERE FENTRYID IN ('t19-e1', 't19-e2'); DELETE FROM T_BAS_ASSISTANTDATAENTRY WHERE FENTRYID IN ('t19-e1', 't19-e2');"
            + " DELETE FROM T_BAS_ASSISTANTDATA_L WHERE FID IN (SELECT FID FROM T_BAS_ASSISTANTDATA WHERE FNUMBER = 't19-type'); DELETE FROM T_BAS_ASSISTANTDATA WHERE FNUMBER = 't19-type'");
        // Names come as texts by locale, at any depth of the JSON object.
        Program.Call("IBusinessDataService", "AddAssistData", JArray.Parse("[{FNumber:'t19-type',FName:{'2052':'t19 colour'},FSubSystemId:'BOS',FValue:["
            + "{FAssistEntryID:'t19-e1',FNumber:'t19-e1',FName:{'2052':'t19-e1 value'},FForbidStatus:'A',FOrgId:1},{FAssistEntryID:'t19-e2',FNumber:'t19-e2',FName:{'2052':'t19-e2 value'},FForbidStatus:'A',FOrgId:1}]}]"));
        string fid = DBUtils.ExecuteScalar<string>(ctx, "SELECT FID FROM T_BAS_ASSISTANTDATA WHERE FNUMBER = 't19-type'", null);
        Assert.False(string.IsNullOrEmpty(fid));
        Assert.Equal(2, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_BAS_ASSISTANTDATAENTRY WHERE FID = '" + fid + "'", 0));
        Assert.Equal("t19-e2 value", DBUtils.ExecuteScalar<string>(ctx, "SELECT FDATAVALUE FROM T_BAS_ASSISTANTDATAENTRY_L WHERE FENTRYID = 't19-e2'", null));
    }

    [Fact]
    public void ControlPolicySavesTheUpdatedTargetOrganisationsWithTheirProperties()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_BDCtrlPropEntry WHERE FTARGETORGENTRYID IN (SELECT FTARGETORGENTRYID FROM T_ORG_BDCtrlTOrgEntry WHERE FPOLICYID = 't2-p');"
            + " DELETE FROM T_ORG_BDCtrlTOrgEntry WHERE FPOLICYID = 't2-p'");
        // Each target organisation's nested rows are the collection the service reads.
        Program.Call("IBaseDataControlPolicyService", "ExtendBatchSave", JArray.Parse("[[{TargetOrg_Id:101,IsForbidden:true,PropertyEntrys:[{Key:'FName',ControlTypeId:2,DefaultValue:'',Locked:'True'}]},"
            + "{TargetOrg_Id:102,IsForbidden:true,PropertyEntrys:[{Key:'FName',ControlTypeId:2,DefaultValue:'',Locked:'True'}]}],['102'],'t2-p']"));
        Assert.Equal(102, DBUtils.ExecuteScalar<int>(ctx, "SELECT FTARGETORGID FROM T_ORG_BDCtrlTOrgEntry WHERE FPOLICYID = 't2-p' AND FISFORBIDDEN = '1'"));
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT count(1) FROM T_ORG_BDCtrlTOrgEntry WHERE FPOLICYID = 't2-p'"));
        Assert.Equal("FName 2 ' ' 1", DBUtils.ExecuteScalar<string>(ctx, "SELECT p.FKEY || ' ' || p.FCONTROLTYPEID || ' ''' || p.FDEFAULTVALUE || ''' ' || p.FLOCKED FROM T_ORG_BDCtrlPropEntry p"
            + " JOIN T_ORG_BDCtrlTOrgEntry o ON o.FTARGETORGENTRYID = p.FTARGETORGENTRYID WHERE o.FPOLICYID = 't2-p'"));
    }

    [Fact]
    public void UncommonCharactersAreReadOnceAndThenServedFromTheCache()
    {
        CacheUtil.ClearCache(ctx.DBId, "Kingdee.BOS.App.Core.Acronym", "BOS_UNCOMMONCHARACTER");
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ACRONYM WHERE FACRONYM LIKE 't2%'; INSERT INTO T_BAS_ACRONYM VALUES ('囧', 't2j')");
        var first = (DynamicObjectCollection)Program.Call("IAcronymService", "GetUncommonCharacter", new JArray());
        Assert.Contains(first, c => (string)c["FCHINESE"] == "囧" && (string)c["FACRONYM"] == "t2j");
        DBUtils.Execute(ctx, "INSERT INTO T_BAS_ACRONYM VALUES ('槑', 't2m')");
        Assert.Same(first, Program.Call("IAcronymService", "GetUncommonCharacter", new JArray()));
    }

    [Fact]
    public void BackupFileIdIsFoundByTheBackupId()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BackupFile WHERE FID = 't2-b'; INSERT INTO T_BAS_BackupFile VALUES ('t2-b', 'file-9')");
        Assert.Equal("file-9", Program.Call("ILogClearService", "GetBackupFileId", new JArray { "t2-b" }));
        Assert.Equal("", Program.Call("ILogClearService", "GetBackupFileId", new JArray { "t2-none" }));
    }

    [Fact]
    public void AssistantDataNameIsTakenByAnotherEntryOfItsTypeAndAForbiddenOneCountsApart()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ASSISTANTDATAENTRY_L WHERE FENTRYID LIKE 't18-%'; DELETE FROM T_BAS_ASSISTANTDATAENTRY WHERE FENTRYID LIKE 't18-%'; DELETE FROM T_BAS_ASSISTANTDATA WHERE FID = 't18-type';"
            + " INSERT INTO T_BAS_ASSISTANTDATA (FID, FNUMBER) VALUES ('t18-type', 'T18');"
            + " INSERT INTO T_BAS_ASSISTANTDATAENTRY (FENTRYID, FID, FNUMBER, FFORBIDSTATUS) VALUES ('t18-e1', 't18-type', 'A01', 'A'), ('t18-e2', 't18-type', 'A02', 'B');"
            + " INSERT INTO T_BAS_ASSISTANTDATAENTRY_L (FPKID, FENTRYID, FLOCALEID, FDATAVALUE) VALUES ('18001', 't18-e1', 2052, 'Red'), ('18002', 't18-e2', 2052, 'Blue')");
        System.Func<string, int> sameName = name => (int)Program.Call("IAssistantDataService", "IsExistSameName",
            JArray.Parse("[['BOS_ASSISTANTDATA_DETAIL',{FId:'t18-type',MultiLanguageText:[{LocaleId:2052,DataValue:'" + name + "'}]}]]"));
        Assert.Equal(1, sameName("Red"));
        Assert.Equal(2, sameName("Blue"));
        Assert.Equal(0, sameName("Green"));
        // Each locale's text is compared with that locale's rows.
        Assert.Equal(1, (int)Program.Call("IAssistantDataService", "IsExistSameName",
            JArray.Parse("[['BOS_ASSISTANTDATA_DETAIL',{FId:'t18-type',MultiLanguageText:[{LocaleId:2052,DataValue:'Red'},{LocaleId:1033,DataValue:'Scarlet'}]}]]")));
    }
}
