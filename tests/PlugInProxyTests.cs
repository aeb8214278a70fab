using System;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Xunit;

// The operation service plug-ins a form's operation names, handed the operation's events by its plug-in proxy (OperationServicePlugInProxy).
public class PlugInProxyTests
{
    private readonly Context ctx = Program.Start();

    public class TransactionPlugIn : AbstractOperationServicePlugIn
    {
        public static bool? Offered;

        public override void OnPrepareOperationServiceOption(OnPrepareOperationServiceEventArgs e)
        {
            Offered = e.SupportTransaction;
        }
    }

    [Fact]
    public void AnOperationsPlugInsArePreparedWithItsOptions()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(PlugInProxyTests).Assembly.CodeBase).LocalPath);
        string form = File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")).Replace("BOS_TestBill", "T22_P2")
            .Replace("<OperationName>提交</OperationName>", "<OperationName>提交</OperationName><ServicePlugins><PlugIn><Id>Tx</Id><ClassName>"
                + typeof(TransactionPlugIn).AssemblyQualifiedName + "</ClassName></PlugIn></ServicePlugins>");
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T22_P2'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = 'T22_P2';" + form);
        var info = ((FormMetadata)new MetaDataService().Load(ctx, "T22_P2", true)).BusinessInfo;
        foreach (bool ignore in new[] { true, false })
        {
            OperateOption option = OperateOption.Create();
            option.SetVariableValue("IgnoreTransaction", ignore);
            new Submit(ctx).Initialize(info, "Submit", option);
            Assert.Equal(!ignore, TransactionPlugIn.Offered);
        }
    }
}
