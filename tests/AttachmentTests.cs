using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// AttachmentDal, which the conversion service calls to carry attachments to target bills, reached by class name as the host does.
public class AttachmentTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void FormAttachmentsOfTheSourceBillsAreFoundUnlessATargetBillAlreadyHoldsTheirCopy()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ATTACHMENT WHERE FID BETWEEN 96701 AND 96709;"
            + " INSERT INTO T_BAS_ATTACHMENT (FID, FBILLTYPE, FINTERID, FENTRYINTERID, FSOURCEID) VALUES (96701, 'F96701', '100', '-1', 0), (96702, 'F96701', '100', '5', 0),"
            + " (96703, 'F96701', '101', '-1', 0), (96704, 'F96702', '200', '-1', 96701)");
        JArray args = JArray.Parse("['F96701', 0, '', ['100', '101'], 'F96702', ['200']]");
        var found = (DynamicObjectCollection)Program.Call("AttachmentDal", "GetAttachment", args);
        Assert.Equal(new[] { 96703L }, found.Select(a => System.Convert.ToInt64(a["FID"])));
        args[5] = new JArray("201");
        found = (DynamicObjectCollection)Program.Call("AttachmentDal", "GetAttachment", args);
        Assert.Equal(new[] { 96701L, 96703L }, found.Select(a => System.Convert.ToInt64(a["FID"])).OrderBy(i => i));
    }
    // The copy is built from the source's columns, bytes and language rows, then saved through the attachment form, where the licence refuses.
    [Fact]
    public void CopiesOfSourceAttachmentsReachTheLicenceCheckOfTheirSave()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ATTACHMENT WHERE FID BETWEEN 96711 AND 96719 OR FSOURCEID = 96711; DELETE FROM T_BAS_ATTACHMENT_L WHERE FID BETWEEN 96711 AND 96719;"
            + " INSERT INTO T_BAS_ATTACHMENT (FID, FBILLTYPE, FINTERID, FENTRYINTERID, FATTACHMENTNAME, FATTACHMENT, FISALLOWDOWNLOAD, FSOURCEID) VALUES (96711, 'F96711', '100', '-1', 'a.txt', '\\x414243', '1', 0);"
            + " INSERT INTO T_BAS_ATTACHMENT_L (FPKID, FID, FLOCALEID, FATTACHMENTDES) VALUES (96711, 96711, 2052, '说明'), (96712, 96711, 1033, 'note')");
        var e = Assert.ThrowsAny<System.Exception>(() => Program.Call("AttachmentDal", "CopyAttachment",
            JArray.Parse("[[{'AttachmentId':96711,'TargetFormId':'F96712','TargetBillId':'300','TargetBillNo':'B300','TargetEntityId':'-1','Level':0}]]")));
        Assert.Contains("licence does not allow the operation Save of BOS_Attachment", (e.InnerException ?? e).Message);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_ATTACHMENT WHERE FSOURCEID = 96711", 0));
    }
}
