using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.App.Core.BusinessFlow.ReserveLogic;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BusinessService;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Xunit;

// Reservation links carried along the flow, as the save operation runs them behind its licence check once link tracking has filled the reserve
// context: target row 93311 of BOS_TestTgtBill pushed from the test bill's row 100011 with a quantity of 5, under the operation's business
// services that move reservations on or release them (the reservation service itself belongs to the stock application, not loaded here).
public class ReserveLinkTests
{
    private readonly Context ctx = Program.Start();

    // The reserve context link tracking leaves for the operation's reservation business service.
    private ReserveContext Pushed(FormBusinessService service)
    {
        string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ReserveLinkTests).Assembly.CodeBase).LocalPath), "data");
        foreach (string file in new[] { "BOS_TestBill.sql", "BOS_TestPush.sql" })
        {
            DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, file)));
        }
        DBUtils.Execute(ctx, "DELETE FROM T_BF_TABLEDEFINE WHERE FFORMID IN ('BOS_TestBill', 'BOS_TestTgtBill') OR FTABLENAME IN ('T_TEST_BILLENTRY', 'T_TEST_TGTBILLENTRY');"
            + " INSERT INTO T_BF_TABLEDEFINE VALUES (93211, 'BOS_TestBill', 'FEntity', 'T_TEST_BILLENTRY', 'T_TEST_BILLENTRY', 5011), (93212, 'BOS_TestTgtBill', 'FEntity', 'T_TEST_TGTBILLENTRY', 'T_TEST_TGTBILLENTRY', 5012)");
        new Kingdee.BOS.App.Core.BusinessDataService().ClearCache("Kingdee.BOS.App.Core.BusinessFlow.BusinessFlowMetadataReader", ctx.DBId, new List<string> { "TableDefineCollection" });
        BusinessInfo info = ((FormMetadata)new Kingdee.BOS.App.Core.MetaDataService().Load(ctx, "BOS_TestTgtBill", true)).BusinessInfo;
        DynamicObject bill = new DynamicObject(info.GetDynamicObjectType());
        bill["Id"] = 93301L;
        bill["BillNo"] = "T93301";
        DynamicObjectCollection entries = (DynamicObjectCollection)bill["FEntity"];
        DynamicObject entry = new DynamicObject(entries.DynamicCollectionItemPropertyType);
        entry["Id"] = 93311L;
        entry["Qty"] = 5m;
        entries.Add(entry);
        Row<Id> row = new Row<Id> { Id = new Id("T_TEST_TGTBILLENTRY", 93311), SId = new Id("T_TEST_BILLENTRY", 100011), DataEntity = entry };
        row.SAmounts.Add(new SAmount { SFld = "FJoinQty", TFld = "FQty", Val = 5 });
        Sheet<Id> sheet = new Sheet<Id> { Id = "BOS_TestTgtBill,FEntity_Link,93301" };
        sheet.Rows.Add(row);
        ReserveContext reserve = new ReserveContext(OperateOption.Create())
        {
            Context = ctx, TargetBusinessInfo = info, Sheets = new Sheets<Id> { sheet }, RouteTrees = new Dictionary<string, RouteTreeNode>(), AEDRows = new AED<Row<Id>>(),
            ReserveServiceMetaData = service
        };
        reserve.AEDRows.AddList.Add(row);
        return reserve;
    }

    [Fact]
    public void APushedRowIsHandedOnWithItsSourceAndTargetBillsAndItsQuantity()
    {
        ReserveLinkConvertPoxy convert = new ReserveLinkConvertPoxy(Pushed(new UpdateReserveLinkBusinessServiceMeta { BaseSupplyQtyField = "FQty" }));
        convert.Do();
        var handed = convert.ConverInfoInWb.Single();
        Assert.Equal("BOS_TestBill 100001 100011 SRC001 > BOS_TestTgtBill 93301 93311 T93301 5", string.Join(" ", handed.SrcBillInfo.FormID, handed.SrcBillInfo.InterID, handed.SrcBillInfo.EntryID,
            handed.SrcBillInfo.BillNo, ">", handed.TargetBillInfo.FormID, handed.TargetBillInfo.InterID, handed.TargetBillInfo.EntryID, handed.TargetBillInfo.BillNo, handed.BaseConvertQty.ToString("0")));
    }

    [Fact]
    public void OnlyAReleaseOfTypeOneReleasesThePushedRows()
    {
        ReserveLinkReleasePoxy release = new ReserveLinkReleasePoxy(Pushed(new ReleaseReserveLinkBusinessServiceMeta { ReleaseType = "0", BaseQtyField = "FQty" }));
        release.Do();
        Assert.Null(release.ConverInfoInWb);
        release = new ReserveLinkReleasePoxy(Pushed(new ReleaseReserveLinkBusinessServiceMeta { ReleaseType = "1", BaseQtyField = "FQty" }));
        release.Do();
        Assert.Equal(5m, release.ConverInfoInWb.Single().BaseConvertQty);
    }
}
