using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Xunit;

// Where tests begin behind the licence check (OnlyViewVerifier), which refuses every operation here, as it must: a test's own call first
// meets the refusal, then runs the steps the operation's Excute takes after it.
public static class Licence
{
    // The operation's Excute, refused at the check after the steps its class takes before it (keys, policies ...), then the steps after the
    // check: the services' context, a new result and the run.
    public static IOperationResult Behind(AbstractOprerationService op, DynamicObject[] dataEntities)
    {
        Assert.Contains("The licence does not allow the operation", Assert.ThrowsAny<KDException>(() => op.Excute(dataEntities)).Message);
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        Type t = typeof(AbstractOprerationService);
        try
        {
            t.GetProperty("DataEntities").SetValue(op, dataEntities);
            t.GetMethod("InitAppBusinessServiceContext", Any).Invoke(op, null);
            t.GetProperty("OperationResult").SetValue(op, t.GetMethod("CreateOperationResult", Any).Invoke(op, null));
            t.GetMethod("DoExcete", Any).Invoke(op, null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        return op.OperationResult;
    }

    // An operation class of the library that only its services make (Delete, Allocate ...), made with the context (and `args`).
    public static AbstractOprerationService Operation(Context ctx, string name, params object[] args)
    {
        return (AbstractOprerationService)Activator.CreateInstance(typeof(Save).Assembly.GetType("Kingdee.BOS.App.Core." + name, true), new object[] { ctx }.Concat(args).ToArray());
    }

    // Runs `call` with the program's service of `contract` resolved to `own`, a test's service whose operation begins behind the check,
    // where an operation that runs behind it hands its work on to that service.
    public static T With<T>(Type contract, Type own, Func<T> call)
    {
        ServiceFactory.GetService<ITimeService>(null); // the factory fills its map on first use
        var services = (Dictionary<Type, Type>)typeof(ServiceFactory).GetField("implementations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Type program = services[contract];
        services[contract] = own;
        try
        {
            return call();
        }
        finally
        {
            services[contract] = program;
        }
    }

    // A test's own plug-in of one form's operation, registered while a job runs: it keeps what the job's code handed that operation.
    public class Handed : AbstractOperationServicePlugIn
    {
        public static Handed Last;
        public DynamicObject[] DataEntities;

        public override void OnPrepareOperationServiceOption(OnPrepareOperationServiceEventArgs e)
        {
            Last = this;
        }

        public override void BeforeDoSaveExecute(BeforeDoSaveExecuteEventArgs e)
        {
            DataEntities = e.DataEntitys;
        }
    }

    // Runs `job`, whose own code hands form `formId` to its operation `operation` through that operation's service, which the licence
    // refuses; then begins that operation (`op`, made as the service makes it) behind the check, on the form and option it was handed and
    // on the documents it was handed (a save's) or those of the ids it was handed (`ids`, as the test knows them).
    public static IOperationResult Behind(Context ctx, string formId, string operation, Action job, AbstractOprerationService op, params object[] ids)
    {
        Handed.Last = null;
        DBUtils.Execute(ctx, "DELETE FROM T_META_OPERATESERVICEPLUGIN WHERE FID = 990001; INSERT INTO T_META_OPERATESERVICEPLUGIN (FID, FFORMID, FOPERATENUMBER, FPLUGINCLASS)"
            + " VALUES (990001, @F, @O, @C)", new SqlParam("@F", KDDbType.String, formId), new SqlParam("@O", KDDbType.String, operation),
            new SqlParam("@C", KDDbType.String, typeof(Handed).AssemblyQualifiedName));
        try
        {
            job();
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_META_OPERATESERVICEPLUGIN WHERE FID = 990001");
        }
        Handed handed = Handed.Last;
        Assert.NotNull(handed);
        op.Initialize(handed.BusinessInfo, handed.FormOperation.Operation, handed.Option);
        return Behind(op, ids.Length == 0 ? handed.DataEntities : new BusinessDataReader(ctx).Load(ids, handed.BusinessInfo.GetDynamicObjectType()));
    }
}
