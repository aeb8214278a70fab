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
    // The copy is built from the source's columns, bytes and language rows, then saved through the attachment form, behind the licence check.
    [Fact]
    public void CopiesOfSourceAttachmentsAreSavedOnTheTargetBillWithTheirBytesAndTexts()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ATTACHMENT_L WHERE FID BETWEEN 96711 AND 96719 OR FID IN (SELECT FID FROM T_BAS_ATTACHMENT WHERE FSOURCEID = 96711);"
            + " DELETE FROM T_BAS_ATTACHMENT WHERE FID BETWEEN 96711 AND 96719 OR FSOURCEID = 96711;"
            + " INSERT INTO T_BAS_ATTACHMENT (FID, FBILLTYPE, FINTERID, FENTRYINTERID, FATTACHMENTNAME, FATTACHMENT, FISALLOWDOWNLOAD, FSOURCEID) VALUES (96711, 'F96711', '100', '-1', 'a.txt', '\\x414243', '1', 0);"
            + " INSERT INTO T_BAS_ATTACHMENT_L (FPKID, FID, FLOCALEID, FATTACHMENTDES) VALUES (96711, 96711, 2052, '说明'), (96712, 96711, 1033, 'note')");
        Licence.Behind(ctx, "BOS_Attachment", "Save", () =>
        {
            var e = Assert.ThrowsAny<System.Exception>(() => Program.Call("AttachmentDal", "CopyAttachment",
                JArray.Parse("[[{'AttachmentId':96711,'TargetFormId':'F96712','TargetBillId':'300','TargetBillNo':'B300','TargetEntityId':'-1','Level':0}]]")));
            Assert.Contains("licence does not allow the operation Save of BOS_Attachment", (e.InnerException ?? e).Message);
        }, new Kingdee.BOS.App.Core.Save(ctx));
        Assert.Equal("F96712 300 B300 a.txt ABC A", DBUtils.ExecuteScalar<string>(ctx, "SELECT FBILLTYPE || ' ' || FINTERID || ' ' || FBILLNO || ' ' || FATTACHMENTNAME || ' ' || convert_from(FATTACHMENT, 'UTF8') || ' ' || FBILLSTATUS"
            + " FROM T_BAS_ATTACHMENT WHERE FSOURCEID = 96711", null));
        Assert.Equal("1033 note,2052 说明", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FLOCALEID || ' ' || FATTACHMENTDES, ',' ORDER BY FLOCALEID) FROM T_BAS_ATTACHMENT_L WHERE FID IN (SELECT FID FROM T_BAS_ATTACHMENT WHERE FSOURCEID = 96711)", null));
    }
}
