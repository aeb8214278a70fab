using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Xunit;

// The plug-ins of the mail virtual-account forms' delete and save operations, behind the operations' licence check.
public class MailVirtualAccountPlugInTests
{
    private readonly Context ctx = Program.Start();

    public MailVirtualAccountPlugInTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_MAILSENDACCOUNT WHERE FID IN (1101, 1102); DELETE FROM T_BAS_MAILVIRTUALACCOUNT WHERE FID = 1101;"
            + " INSERT INTO T_BAS_MAILVIRTUALACCOUNT (FID) VALUES (1101);"
            + " INSERT INTO T_BAS_MAILSENDACCOUNT (FID, FUSERID, FWFSENDACCOUNT) VALUES (1101, 1101, 1101), (1102, 1101, 1109)");
    }

    [Fact]
    public void DeletingVirtualAccountsDropsTheSendAccountsLeftWithoutOne()
    {
        var plugIn = new MailVirtualAccountDeletePlugIn();
        plugIn.SetContext(ctx, null, null, null);
        plugIn.EndOperationTransaction(null);
        Assert.Equal("1101", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID::text, ',') FROM T_BAS_MAILSENDACCOUNT WHERE FID IN (1101, 1102)", null));
    }

    [Fact]
    public void SavingAUserAndSendAccountPairThatExistsIsRefused()
    {
        var info = ((FormMetadata)new MetaDataService().Load(ctx, "SEC_User")).BusinessInfo;
        var plugIn = new MailVAUserEntitySavePlugIn();
        plugIn.SetContext(ctx, info, null, null);
        var validators = new List<AbstractValidator>();
        plugIn.OnAddValidators(new AddValidatorsEventArgs(validators, new DynamicObject[0]));

        var type = new DynamicObjectType("MailVAUser");
        type.RegisterSimpleProperty("Id", typeof(string));
        type.RegisterSimpleProperty("FUserId_Id", typeof(long));
        type.RegisterSimpleProperty("FWFSendAccount_Id", typeof(int));
        var pairs = new[] { new DynamicObject(type), new DynamicObject(type) };
        pairs[0]["FUserId_Id"] = 1101L;
        pairs[0]["FWFSendAccount_Id"] = 1101;
        pairs[1]["FUserId_Id"] = 1101L;
        pairs[1]["FWFSendAccount_Id"] = 1102;
        // The stored pair saved again is not a duplicate of itself.
        var again = new DynamicObject(type);
        again["Id"] = "1101";
        again["FUserId_Id"] = 1101L;
        again["FWFSendAccount_Id"] = 1101;
        var entities = new[] { new ExtendedDataEntity(pairs[0], 0, 0), new ExtendedDataEntity(pairs[1], 1, 0), new ExtendedDataEntity(again, 2, 0) };
        var validateContext = new ValidateContext(Kingdee.BOS.Core.DynamicForm.Enum_TimingPoint.InOperation, info, null, "Save", false);
        validators[0].Initialize(entities, validateContext, ctx);
        validators[0].Validate(entities, validateContext, ctx);
        Assert.Equal("该记录已存在，不需要重复保存。", validateContext.Error().Single().Message);
    }
}
