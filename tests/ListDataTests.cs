using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IListDataServices on a list's temporary table (rows numbered by fidentityid) and a form's list counted by a filter scheme, as the host resolves and calls it.
public class ListDataTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AListTableIsCountedPagedLocatedAndItsRowsDeletedByKey()
    {
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS TMP_T70_LIST; CREATE TABLE TMP_T70_LIST (fidentityid int, FID varchar(36), FNAME varchar(50));"
            + " INSERT INTO TMP_T70_LIST VALUES (1, 'a1', 'x'), (2, 'a2', 'y'), (3, 'a3', 'z')");
        Assert.Equal(3, Program.Call("IListDataServices", "GetRowCount", new JArray("TMP_T70_LIST")));
        var page = (DynamicObjectCollection)Program.Call("IListDataServices", "GetData", new JArray("TMP_T70_LIST", 2, 3, null));
        Assert.Equal(new[] { "a2", "a3" }, page.Select(r => (string)r["FID"]).ToArray());
        // A page in a given order is cut from that order.
        Assert.Equal("a3", ((DynamicObjectCollection)Program.Call("IListDataServices", "GetData", new JArray("TMP_T70_LIST", 1, 1, "FNAME DESC")))[0]["FID"]);
        Assert.Equal(2, ((DataTable)Program.Call("IListDataServices", "FastLocate", new JArray("TMP_T70_LIST", "FNAME", "'y'"))).Rows[0][0]);
        Program.Call("IListDataServices", "DeleteTableRows", JArray.Parse("['TMP_T70_LIST','FID',['a1','a3']]"));
        Assert.Equal(new object[] { "a2" }, (object[])Program.Call("IListDataServices", "GetIds", new JArray("TMP_T70_LIST", "FID")));
        var empty = Assert.ThrowsAny<System.Exception>(() => Program.Call("IListDataServices", "DeleteTableRows", JArray.Parse("['TMP_T70_LIST','FID',[]]")));
        Assert.StartsWith("不能为空", empty.InnerException.Message);
        DBUtils.Execute(ctx, "DROP TABLE TMP_T70_LIST");
    }

    [Fact]
    public void AListIsCountedByItsFilterSchemesRuleOrWhollyWithoutAScheme()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID BETWEEN 7201 AND 7203; DELETE FROM T_BAS_FILTERSCHEME WHERE FSCHEMEID = 't72s'; DELETE FROM T_BAS_FILTERSCHEENTRY WHERE FSCHEMEID = 't72s';"
            + " INSERT INTO T_SEC_USER (FUSERID, FUSERACCOUNT, FNAME) VALUES (7201, 't72a', 'A'), (7202, 't72b', 'B'), (7203, 'x72c', 'C');"
            + " INSERT INTO T_BAS_FILTERSCHEME (FSCHEMEID, FFORMID, FSCHEMENAME) VALUES ('t72s', 'SEC_User', 'T72');"
            + " INSERT INTO T_BAS_FILTERSCHEENTRY (FENTRYID, FSCHEMEID, FENTITYKEY, FVALUE) VALUES ('t72e', 't72s', 'FilterRule', '[{\"FieldName\":\"FUserAccount\",\"Value\":\"t72a\",\"Logic\":\"OR\"},{\"FieldName\":\"FUserAccount\",\"Value\":\"t72b\"}]')");
        int all = DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_SEC_USER", 0);
        Assert.Equal(2, Program.Call("IListDataServices", "GetListRowCount", new JArray("SEC_User", "t72s")));
        Assert.Equal(all, Program.Call("IListDataServices", "GetListRowCount", new JArray("SEC_User", "")));
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID BETWEEN 7201 AND 7203");
    }
}
