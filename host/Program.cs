// The start: does the application server's part for this library, serving one request from the command line:
// AppServer.exe <contract or class name> <method> [JSON array of the arguments after the Context].
// It starts the real-time alert queue's processor and lets the work the request hands to other threads end before it exits.
namespace Kingdee.BOS.App.Host
{
    using System;
    using System.Configuration;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Kingdee.BOS.App.Core.RealTimeWarn.MQ;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.EntityElement;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Npgsql;

    public static class Program
    {
        private static readonly object StartLock = new object();

        private static Context context;

        // How JSON arguments convert to the parameter types.
        private static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new LocaleValueConverter(), new FormConverter(), new DerivedClassConverter() } });

        private static readonly Lazy<Type[]> LoadedTypes = new Lazy<Type[]>(() => new[] { typeof(Context).Assembly, Assembly.Load("Kingdee.BOS.App.Core") }.SelectMany(a => a.GetTypes()).ToArray());

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: AppServer.exe <contract or class> <method> [json array of arguments]");
                return 2;
            }
            IMQProcessor processor = new MQProcessorProvider().GetMQProcessor();
            try
            {
                Start();
                processor.Start();
                object[] given;
                object result = Call(args[0], args[1], args.Length > 2 ? JArray.Parse(args[2]) : new JArray(), out given);
                Console.WriteLine(Print(given ?? result));
                return 0;
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                // The queued alerts are handled before the processor stops.
                WaitForBackgroundWork(0);
                processor.Stop();
            }
        }

        // A result as the host prints it: JSON of its values.
        public static string Print(object result)
        {
            return JsonConvert.SerializeObject(result, Formatting.Indented, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Converters = { new DynamicObjectConverter(), new LocaleValueConverter(), new FormConverter() }
            });
        }

        // Waits until the alert queue is empty and no more thread-pool threads are busy than the given number.
        public static void WaitForBackgroundWork(int busyBefore)
        {
            IMessageQueue queue = new WarnMessageQueueProvider().GetQueue();
            for (int idle = 0; idle < 2; )
            {
                idle = BusyThreads() <= busyBefore && queue.Count == 0 ? idle + 1 : 0;
                Thread.Sleep(idle == 0 ? 100 : 20);
            }
        }

        private static int BusyThreads()
        {
            int available, max, io;
            ThreadPool.GetAvailableThreads(out available, out io);
            ThreadPool.GetMaxThreads(out max, out io);
            return max - available;
        }

        // Reads the settings, hands the connection string to the data layer, applies db/*.sql once and builds the Context.
        public static Context Start()
        {
            lock (StartLock)
            {
                if (context != null)
                {
                    return context;
                }
                // CodeBase, not Location: a test runner may run a shadow copy of this assembly.
                string exe = new Uri(typeof(Program).Assembly.CodeBase).LocalPath;
                // Assemblies of the platform that the code loads by name are the stand-in's.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                    new[] { "Kingdee.BOS.App.Security", "Kingdee.BOS.Web", "Kingdee.K3.BD.App.Core", "Kingdee.BOS.App.CloudHealthService",
                        "Kingdee.BOS.Business.DynamicForm", "Kingdee.BOS.ServiceFacade.KDServiceFx", "Kingdee.BOS.Model" }.Contains(new AssemblyName(e.Name).Name) ? typeof(Context).Assembly : null;
                Configuration config = ConfigurationManager.OpenExeConfiguration(exe);
                DBUtils.ConnectionString = config.ConnectionStrings.ConnectionStrings["kdappcore"].ConnectionString;
                string dir = Path.Combine(Path.GetDirectoryName(exe), "db");
                using (NpgsqlConnection connection = new NpgsqlConnection(DBUtils.ConnectionString))
                {
                    connection.Open();
                    foreach (string file in Directory.GetFiles(dir, "*.sql").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        using (NpgsqlCommand command = new NpgsqlCommand(File.ReadAllText(file), connection))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    // Types the scripts made (citext) are known to the connections that follow.
                    connection.ReloadTypes();
                }
                KeyValueConfigurationCollection settings = config.AppSettings.Settings;
                Context ctx = new Context
                {
                    DBId = new NpgsqlConnectionStringBuilder(DBUtils.ConnectionString).Database,
                    UserId = long.Parse(settings["UserId"].Value),
                    UserName = settings["UserName"].Value,
                    UserLocale = new CultureInfo(int.Parse(settings["Locale"].Value)),
                    UserToken = Guid.NewGuid().ToString()
                };
                // What the server sets at a user's login: the passport the user row holds and the data centre's time zone.
                ctx.KDPassportId = DBUtils.ExecuteScalar<string>(ctx, "SELECT FKDPASSPORTID FROM T_SEC_USER WHERE FUSERID = @FUSERID", null,
                    new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
                ctx.SystemTimeZone = new Kingdee.BOS.App.Core.TimeService().GetDataCenterSysTimeZone(ctx);
                ctx.CurrentUserTimeZone = ctx.SystemTimeZone;
                // The threads work in the user's culture, as the server's sign-in sets it (PasswordPolicyService.VerifyPassword).
                CultureInfo.DefaultThreadCurrentCulture = ctx.UserLocale;
                context = ctx;
                return context;
            }
        }

        // A contract resolves through ServiceFactory; a class name is the class of Kingdee.BOS.App.Core of that name.
        public static object GetService(string name, Context ctx)
        {
            Type[] types = Assembly.Load("Kingdee.BOS.App.Core").GetTypes();
            Type cls = types.FirstOrDefault(t => t.IsClass && (!t.IsAbstract || t.IsSealed) && (t.Name == name || t.FullName == name));
            if (cls != null)
            {
                // A static class: its methods are called on the type.
                if (cls.IsAbstract)
                {
                    return cls;
                }
                // A class made with the Context alone gets it; so does one that takes it by its Context property.
                bool takesContext = cls.GetConstructor(Type.EmptyTypes) == null && cls.GetConstructor(new[] { typeof(Context) }) != null;
                object service = takesContext ? Activator.CreateInstance(cls, ctx) : Activator.CreateInstance(cls);
                PropertyInfo contextProperty = cls.GetProperty("Context", typeof(Context));
                if (!takesContext && contextProperty != null && contextProperty.GetSetMethod() != null)
                {
                    contextProperty.SetValue(service, ctx);
                }
                return service;
            }
            Type contract = types.SelectMany(t => t.GetInterfaces()).FirstOrDefault(i => i.Name == name || i.FullName == name);
            if (contract == null)
            {
                throw new ArgumentException("no service or contract named " + name);
            }
            return typeof(ServiceFactory).GetMethod("GetService").MakeGenericMethod(contract).Invoke(null, new object[] { ctx });
        }

        // Calls the method of that name whose parameters take the arguments: after the Context, or alone when it takes none.
        // Work it hands to the thread pool ends before the call returns.
        public static object Call(string service, string method, JArray args)
        {
            object[] given;
            return Call(service, method, args, out given);
        }

        // The same, giving too the arguments after the Context as a method that returns nothing left them (RunDynamicItem fills its items).
        public static object Call(string service, string method, JArray args, out object[] given)
        {
            Context ctx = Start();
            FormConverter.Named = null;
            object target = GetService(service, ctx);
            int busyBefore = BusyThreads();
            Type targetType = target as Type ?? target.GetType();
            Exception unloaded = null;
            foreach (MethodInfo found in targetType.GetMethods().Where(m => m.Name == method)
                .OrderBy(m => m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType == typeof(Context) ? 0 : 1)
                .ThenBy(m => m.GetParameters().Any(p => IsDocuments(p.ParameterType)) ? 0 : 1))
            {
                // A generic method's type arguments are object, as this library's own callers give them (SendToDoMsg<object>).
                MethodInfo m = found.IsGenericMethodDefinition ? found.MakeGenericMethod(found.GetGenericArguments().Select(t => typeof(object)).ToArray()) : found;
                ParameterInfo[] ps = m.GetParameters();
                int first = ps.Length > 0 && ps[0].ParameterType == typeof(Context) ? 1 : 0;
                if (ps.Length - first != args.Count)
                {
                    continue;
                }
                object[] values = new object[ps.Length];
                if (first == 1)
                {
                    values[0] = ctx;
                }
                bool loading = false;
                try
                {
                    // A form the call names (by a metadata argument or a form id) gives its documents their type.
                    BusinessInfo form = null;
                    string formId = null;
                    for (int i = first; i < ps.Length; i++)
                    {
                        Type type = ps[i].ParameterType.IsByRef ? ps[i].ParameterType.GetElementType() : ps[i].ParameterType;
                        JToken arg = args[i - first];
                        if (IsDocuments(type) && arg.Type != JTokenType.Null)
                        {
                            continue;
                        }
                        // A document type (BusinessDataService.Delete, DBService.AutoSetPrimaryKey) is a form's too.
                        bool docType = type == typeof(DynamicObjectType) || type == typeof(IDataEntityType);
                        if ((type == typeof(BusinessInfo) || docType || typeof(AbstractBusinessMetadata).IsAssignableFrom(type)) && arg.Type == JTokenType.String)
                        {
                            loading = true;
                            AbstractBusinessMetadata metadata = LoadForm(ctx, (string)arg);
                            loading = false;
                            // Metadata of another model type (a conversion flow, a print template) names no form.
                            form = metadata is FormMetadata ? FormConverter.Named = ((FormMetadata)metadata).BusinessInfo : form;
                            values[i] = type == typeof(BusinessInfo) ? ((FormMetadata)metadata).BusinessInfo : docType ? ((FormMetadata)metadata).BusinessInfo.GetDynamicObjectType()
                                : type.IsInstanceOfType(metadata) ? metadata : throw new InvalidCastException();
                            continue;
                        }
                        // A row as expression functions see it (ConvertService.IsPush): a document of the form the call names, its head row in a model of that form.
                        if (type == typeof(Kingdee.BOS.Core.DependencyRules.BOSDynamicRow) && form != null && arg.Type == JTokenType.Object)
                        {
                            values[i] = new Kingdee.BOS.Core.DependencyRules.BOSDynamicRow(ToDocument((JObject)arg, form.GetDynamicObjectType(), form), form.GetEntity(0).Key,
                                Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelHelper.CreateModelProxy(ctx, form));
                            continue;
                        }
                        // A Context that is not the first parameter (InOutDataService.ImportData) is the request's too.
                        if (type == typeof(Context) && arg.Type == JTokenType.Null)
                        {
                            values[i] = ctx;
                            continue;
                        }
                        // A ref or out result starts as the server's caller hands it in: a new OperationResult.
                        values[i] = ps[i].ParameterType.IsByRef && arg.Type == JTokenType.Null && type == typeof(Kingdee.BOS.Core.DynamicForm.IOperationResult)
                            ? new Kingdee.BOS.Core.DynamicForm.OperationResult()
                            : type == typeof(Kingdee.BOS.JSON.JSONObject) && arg.Type == JTokenType.Object ? ToJSONObject((JObject)arg, ctx) : ToValue(arg, type);
                        if (type == typeof(string) && System.Text.RegularExpressions.Regex.IsMatch(ps[i].Name, "formid|objid|objectid|objecttypeid", System.Text.RegularExpressions.RegexOptions.IgnoreCase) && formId == null)
                        {
                            formId = (string)values[i];
                        }
                    }
                    for (int i = first; i < ps.Length; i++)
                    {
                        Type type = ps[i].ParameterType.IsByRef ? ps[i].ParameterType.GetElementType() : ps[i].ParameterType;
                        JToken docs = args[i - first];
                        if (IsDocuments(type) && docs.Type != JTokenType.Null)
                        {
                            DynamicObjectType own = OwnType(DocumentType(type));
                            values[i] = OfNamedClass(docs, type);
                            if (values[i] != null)
                            {
                                continue;
                            }
                            // Documents of a call that names no form come with their form's id: [form id, values].
                            bool named = docs.Type == JTokenType.Array && docs.Count() == 2 && docs[0].Type == JTokenType.String;
                            if (own == null && form == null && formId == null && named)
                            {
                                formId = (string)docs[0];
                                docs = docs[1];
                            }
                            // Rows the call names no form for (link rows) are data objects of their own members.
                            own = own ?? (form == null && formId == null ? MemberType(docs) : null);
                            form = form ?? (own != null ? null : ((FormMetadata)LoadForm(ctx, formId)).BusinessInfo);
                            values[i] = ToDocuments(docs, type, own ?? form.GetDynamicObjectType(), own != null ? null : form);
                        }
                    }
                }
                catch (Exception e) when (!(e is KDException) || loading)
                {
                    // A string that does not load as a form leaves the call to the other overloads (UserParameterService.Save), or tells why if none takes it.
                    unloaded = loading ? e : unloaded;
                    continue;
                }
                // A schedule is handed on as the server's scheduler does: the one its service lists under that id, with the Context and the members given;
                // a service that lists none takes it from the schedule services of this library (an alert plan from WarnScheduleService).
                for (int i = first; i < ps.Length; i++)
                {
                    Kingdee.BOS.Core.Schedule schedule = values[i] as Kingdee.BOS.Core.Schedule;
                    if (schedule != null)
                    {
                        IEnumerable<IScheduleBusinessService> listers = target is IScheduleBusinessService ? new[] { (IScheduleBusinessService)target }
                            : Assembly.Load("Kingdee.BOS.App.Core").GetTypes().Where(t => typeof(IScheduleBusinessService).IsAssignableFrom(t) && !t.IsAbstract)
                                .Select(t => (IScheduleBusinessService)Activator.CreateInstance(t));
                        Kingdee.BOS.Core.Schedule listed = listers.SelectMany(l => l.GetAllScheduleList(ctx)).FirstOrDefault(s => s.ScheduleId == schedule.ScheduleId);
                        // The members given override the listed ones (IScheduleBusinessService.UpdateSchedule, UpdateProgress).
                        if (listed != null)
                        {
                            Json.Populate(args[i - first].CreateReader(), listed);
                        }
                        values[i] = listed ?? schedule;
                        ((Kingdee.BOS.Core.Schedule)values[i]).Context = ctx;
                    }
                }
                object result = m.Invoke(target is Type ? null : target, values);
                WaitForBackgroundWork(busyBefore);
                given = m.ReturnType == typeof(void) ? values.Skip(first).ToArray() : null;
                // A method with ref or out parameters answers with their values too, by name, beside its return value.
                if (ps.Any(p => p.ParameterType.IsByRef))
                {
                    Dictionary<string, object> answer = ps.Where(p => p.ParameterType.IsByRef).ToDictionary(p => p.Name, p => values[p.Position]);
                    if (m.ReturnType != typeof(void))
                    {
                        answer["return"] = result;
                    }
                    return answer;
                }
                return result;
            }
            throw unloaded ?? new MissingMethodException(targetType.FullName, method);
        }

        // A lone data object of a platform class that holds its values in its own members (a bill track's BillNode), or the object of an interface
        // or abstract class that several loaded classes could be (IPreInsertData), comes with its class's name: [class name, values by member].
        private static object OfNamedClass(JToken arg, Type type)
        {
            Type cls = arg.Type == JTokenType.Array && arg.Count() == 2 && arg[0].Type == JTokenType.String && arg[1].Type == JTokenType.Object
                ? LoadedTypes.Value.FirstOrDefault(t => t.Name == (string)arg[0] && type.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null) : null;
            object value = cls == null ? null : Activator.CreateInstance(cls);
            foreach (JProperty member in cls == null ? new JProperty[0] : ((JObject)arg[1]).Properties())
            {
                cls.GetProperty(member.Name).SetValue(value, member.Value.ToObject(cls.GetProperty(member.Name).PropertyType, Json));
            }
            return value;
        }

        // An object parameter takes a JSON array as a list (of strings when all its items are), an object as a dictionary; an interface or
        // abstract parameter takes a JSON object as the one class of the loaded assemblies implementing it that can be given every member
        // (of classes derived from one another, the base), or, where none can, as the object the caller hands in.
        private static object ToValue(JToken arg, Type type)
        {
            if (type == typeof(object) && arg.Type == JTokenType.Array)
            {
                return arg.All(t => t.Type == JTokenType.String) ? (object)arg.ToObject<List<string>>() : arg.Select(t => ToValue(t, type)).ToList();
            }
            if (type == typeof(object) && arg.Type == JTokenType.Object)
            {
                return ((JObject)arg).Properties().ToDictionary(p => p.Name, p => ToValue(p.Value, type));
            }
            // A dictionary keyed by a data-object view (a flow's table definition) takes each key as the JSON text of the view's values.
            Type[] keyValue = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ? type.GetGenericArguments() : null;
            if (keyValue != null && typeof(DynamicObjectView).IsAssignableFrom(keyValue[0]) && arg.Type == JTokenType.Object)
            {
                System.Collections.IDictionary map = (System.Collections.IDictionary)Activator.CreateInstance(type);
                foreach (JProperty entry in ((JObject)arg).Properties())
                {
                    JObject values = JObject.Parse(entry.Name);
                    DynamicObjectType viewType = new DynamicObjectType(keyValue[0].Name);
                    values.Properties().ToList().ForEach(v => viewType.RegisterSimpleProperty(v.Name, typeof(object)));
                    DynamicObject view = new DynamicObject(viewType);
                    values.Properties().ToList().ForEach(v => view[v.Name] = ((JValue)v.Value).Value);
                    map.Add(Activator.CreateInstance(keyValue[0], view), ToValue(entry.Value, keyValue[1]));
                }
                return map;
            }
            object ofClass = type.IsInterface || type.IsAbstract ? OfNamedClass(arg, type) : null;
            if (ofClass != null)
            {
                return ofClass;
            }
            if ((type.IsInterface || type.IsAbstract) && arg.Type == JTokenType.Object)
            {
                Type one = OneClass(type, (JObject)arg);
                if (one != null)
                {
                    return arg.ToObject(one, Json);
                }
                if (type.IsInterface && ((JObject)arg).Properties().All(p => new[] { type }.Concat(type.GetInterfaces()).Any(i => i.GetProperty(p.Name) != null)))
                {
                    return new GivenObject(type, (JObject)arg).GetTransparentProxy();
                }
            }
            // A sequence or list of such interfaces (IMessageSendInfo's Receivers, SaveBizTipsInfos' List<IBizTipsInfos>): each item built the same way.
            if (arg.Type == JTokenType.Array && type.IsGenericType && type.GetGenericArguments().Length == 1 && type.GetGenericArguments()[0].IsInterface
                && type.IsAssignableFrom(typeof(List<>).MakeGenericType(type.GetGenericArguments())))
            {
                System.Collections.IList items = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()));
                arg.ToList().ForEach(item => items.Add(ToValue(item, type.GetGenericArguments()[0])));
                return items;
            }
            return arg.ToObject(type, Json);
        }

        // An interface that no loaded class implements (or none can be given the values), whose object the library's caller hands in (IMessageSendInfo, IDynamicFormView):
        // an object of it answering each property with the value given under its name (its Context, the request's).
        private class GivenObject : System.Runtime.Remoting.Proxies.RealProxy
        {
            private readonly JObject values;

            public GivenObject(Type type, JObject values)
                : base(type)
            {
                this.values = values;
            }

            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                System.Runtime.Remoting.Messaging.IMethodCallMessage call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                JToken value = call.MethodName.StartsWith("get_") ? values[call.MethodName.Substring(4)] : null;
                object result = value != null && value.Type != JTokenType.Null ? ToValue(value, type) : type == typeof(Context) ? Start()
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        // A form by its id, as the metadata service loads it: any metadata it stores, in its own type.
        private static AbstractBusinessMetadata LoadForm(Context ctx, string id)
        {
            return ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, id, true);
        }

        // The one loaded class of that type that has every member given (of classes derived from one another, the base), else null.
        private static Type OneClass(Type type, JObject arg)
        {
            List<Type> classes = LoadedTypes.Value
                .Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null && arg.Properties().All(p => t.GetProperty(p.Name) != null && t.GetProperty(p.Name).GetSetMethod() != null)).ToList();
            classes.RemoveAll(t => classes.Any(other => other != t && other.IsAssignableFrom(t)));
            return classes.Count == 1 ? classes[0] : null;
        }

        // A JSON object where a JSONObject is expected. One that carries a form (a form id under the key BUSINESSINFO, as AllocateService.Issue
        // reads it) holds .NET values, as its client hands them: that form, lists of strings (arrays of strings only) and arrays of other values.
        private static Kingdee.BOS.JSON.JSONObject ToJSONObject(JObject arg, Context ctx)
        {
            Kingdee.BOS.JSON.JSONObject json = (Kingdee.BOS.JSON.JSONObject)Texts(Kingdee.BOS.JSON.JSONObject.Parse(arg.ToString()));
            JProperty form = arg.Properties().FirstOrDefault(p => p.Value.Type == JTokenType.String && string.Equals(p.Name, typeof(BusinessInfo).Name, StringComparison.OrdinalIgnoreCase));
            if (form != null)
            {
                json[form.Name] = ((FormMetadata)LoadForm(ctx, (string)form.Value)).BusinessInfo;
                foreach (JProperty array in arg.Properties().Where(p => p.Value.Type == JTokenType.Array))
                {
                    json[array.Name] = array.Value.All(t => t.Type == JTokenType.String) ? (object)array.Value.ToObject<List<string>>() : array.Value.ToObject<object[]>();
                }
            }
            return json;
        }

        // Texts by locale id ({"2052":"名称"}) at any depth of a JSONObject are LocaleValues, as its client hands names (BusinessDataService.AddAssistData).
        private static object Texts(object value)
        {
            Kingdee.BOS.JSON.JSONObject obj = value as Kingdee.BOS.JSON.JSONObject;
            System.Collections.IList list = value as Kingdee.BOS.JSON.JSONArray;
            if (obj != null && obj.Count > 0 && obj.Keys.All(k => k.Length > 0 && k.All(char.IsDigit)))
            {
                LocaleValue texts = new LocaleValue();
                obj.ToList().ForEach(t => texts[int.Parse(t.Key)] = Convert.ToString(t.Value));
                return texts;
            }
            obj?.Keys.ToList().ForEach(k => obj[k] = Texts(obj[k]));
            for (int i = 0; list != null && i < list.Count; i++)
            {
                list[i] = Texts(list[i]);
            }
            return value;
        }

        // The type of the members of a JSON object (or of the objects of an array), each of its value's type or a collection of rows.
        private static DynamicObjectType MemberType(JToken json)
        {
            DynamicObjectType type = new DynamicObjectType("Row");
            foreach (JProperty member in (json as JArray ?? new JArray(json)).Children<JObject>().SelectMany(o => o.Properties()).GroupBy(p => p.Name).Select(g => g.First()))
            {
                // An array of objects is a collection of rows of their own members (a control policy's PropertyEntrys).
                if (member.Value.Children<JObject>().Any())
                {
                    type.RegisterCollectionProperty(member.Name, MemberType(member.Value));
                    continue;
                }
                object value = member.Value is JValue ? ((JValue)member.Value).Value : null;
                type.RegisterSimpleProperty(member.Name, value == null ? typeof(object) : value.GetType());
            }
            return type;
        }

        private static bool IsDocuments(Type type)
        {
            return DocumentType(type) != null;
        }

        // The data-object class of a document parameter: the parameter's own, its array's or its list's items' (or an ExtendedDataEntitySet's rows).
        private static Type DocumentType(Type type)
        {
            if (type == typeof(DynamicObjectCollection) || type == typeof(Kingdee.BOS.Core.ExtendedDataEntitySet))
            {
                return typeof(DynamicObject);
            }
            Type item = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericArguments().Length == 1 ? type.GetGenericArguments()[0] : type;
            return typeof(DynamicObject).IsAssignableFrom(item) && (item == type || type.IsArray || type.IsAssignableFrom(typeof(List<>).MakeGenericType(item))) ? item : null;
        }

        // A data-object class that declares its own type (as Message.MessageDynamicObjectType) takes its values in that type, with no form.
        private static DynamicObjectType OwnType(Type cls)
        {
            return cls.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(DynamicObjectType)).Select(f => f.GetValue(null))
                .Concat(cls.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(DynamicObjectType)).Select(p => p.GetValue(null)))
                .Cast<DynamicObjectType>().FirstOrDefault(t => t != null && t.ClrType == cls);
        }

        // A JSON object is a document of the form, an array a list of them.
        private static object ToDocuments(JToken json, Type type, DynamicObjectType docType, BusinessInfo form)
        {
            if (typeof(DynamicObject).IsAssignableFrom(type))
            {
                DynamicObject doc = ToDocument((JObject)json, docType, form);
                new Kingdee.BOS.Orm.LoadReferenceObjectManager(docType, new OLEDbDriver(Start()), false).Load(doc);
                return doc;
            }
            List<DynamicObject> docs = ((JArray)json).Select(j => ToDocument((JObject)j, docType, form)).ToList();
            new Kingdee.BOS.Orm.LoadReferenceObjectManager(docType, new OLEDbDriver(Start()), false).Load(docs.ToArray());
            // The documents' rows by entity, as an operation hands them on (InOutDataService.ImportData).
            if (type == typeof(Kingdee.BOS.Core.ExtendedDataEntitySet))
            {
                Kingdee.BOS.Core.ExtendedDataEntitySet set = new Kingdee.BOS.Core.ExtendedDataEntitySet();
                set.Parse(docs, form);
                return set;
            }
            if (type == typeof(DynamicObjectCollection))
            {
                DynamicObjectCollection collection = new DynamicObjectCollection(docType);
                collection.AddRange(docs);
                return collection;
            }
            // An array or list of the parameter's own item class (DynamicObject, or one such as Message).
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(DocumentType(type), docs.Count);
                Array.Copy(docs.ToArray(), array, docs.Count);
                return array;
            }
            System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(DocumentType(type)));
            docs.ForEach(d => list.Add(d));
            return list;
        }

        // Values are set by field key (or entity key for an entry's rows) or by property name; a base-data field takes the referenced object or its id.
        private static DynamicObject ToDocument(JObject json, DynamicObjectType type, BusinessInfo form)
        {
            DynamicObject doc = (DynamicObject)type.CreateInstance();
            foreach (JProperty value in json.Properties())
            {
                Field field = form == null ? null : form.GetField(value.Name);
                Entity entity = form == null ? null : form.GetEntity(value.Name);
                DynamicProperty property = field != null && field.DynamicProperty != null && type.Properties.Contains(field.DynamicProperty) ? field.DynamicProperty
                    : entity != null && entity.DynamicProperty != null && type.Properties.Contains(entity.DynamicProperty) ? entity.DynamicProperty
                    : type.Properties.ContainsKey(value.Name) ? type.Properties[value.Name] : null;
                if (property == null)
                {
                    throw new ArgumentException(string.Format("{0} has no field or property {1}", type.Name, value.Name));
                }
                if (property is DynamicCollectionProperty)
                {
                    DynamicObjectCollection rows = (DynamicObjectCollection)property.GetValue(doc);
                    foreach (JObject row in value.Value.Children<JObject>())
                    {
                        rows.Add(ToDocument(row, ((DynamicCollectionProperty)property).CollectionItemPropertyType, form));
                    }
                }
                else if (property is DynamicComplexProperty && value.Value.Type != JTokenType.Object && field is BaseDataField)
                {
                    // A base-data field given by its id: the referenced object is loaded with the document.
                    ((BaseDataField)field).RefIDDynamicProperty.SetValue(doc, value.Value.ToObject<object>());
                }
                else if (property is DynamicComplexProperty)
                {
                    property.SetValue(doc, ToDocument((JObject)value.Value, ((DynamicComplexProperty)property).ComplexPropertyType, form));
                }
                else
                {
                    property.SetValue(doc, value.Value.ToObject(property.PropertyType, Json));
                }
            }
            return doc;
        }

        // A text in several languages is a JSON object of texts by LCID, {"2052":"text"}; a plain string is the text of the user's locale.
        public class LocaleValueConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(LocaleValue);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                serializer.Serialize(writer, ((LocaleValue)value).ToDictionary(v => v.Key, v => v.Value));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken json = JToken.Load(reader);
                if (json.Type == JTokenType.Null)
                {
                    return null;
                }
                if (json.Type != JTokenType.Object)
                {
                    return new LocaleValue((string)json, Start().UserLocale.LCID);
                }
                LocaleValue value = new LocaleValue();
                foreach (JProperty text in ((JObject)json).Properties())
                {
                    value[int.Parse(text.Name)] = (string)text.Value;
                }
                return value;
            }
        }

        // A form id where a member of an argument's object holds a form's metadata (AllocateParameter.BusinessInfo): the form, loaded through IMetaDataService;
        // a JSON object where a member holds a document (PrintDynamicItem.DataEntity): a document of the form the request named last before it.
        // A form prints as the metadata service stores it: its XML, written by the serializer of its domain model.
        public class FormConverter : JsonConverter
        {
            [ThreadStatic]
            internal static BusinessInfo Named;

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(BusinessInfo) || objectType == typeof(FormMetadata) || objectType == typeof(DynamicObject);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                FormMetadata metadata = value as FormMetadata;
                writer.WriteValue(new Kingdee.BOS.Serialization.DcxmlSerializer(new Kingdee.BOS.Core.Metadata.ElementMetadata.DomainModleDcxmlBinder(
                    metadata == null ? null : new Kingdee.BOS.App.Core.DomainModelReader(Start()).GetDomainModel(metadata.ModelTypeId))).SerializeToString(value, null));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken json = JToken.Load(reader);
                if (objectType == typeof(DynamicObject) && json.Type == JTokenType.Object)
                {
                    if (Named == null)
                    {
                        throw new ArgumentException("documents need the form the call names");
                    }
                    return ToDocuments(json, objectType, Named.GetDynamicObjectType(), Named);
                }
                if (json.Type != JTokenType.String || objectType == typeof(DynamicObject))
                {
                    return json.ToObject(objectType);
                }
                FormMetadata form = (FormMetadata)LoadForm(Start(), (string)json);
                Named = form.BusinessInfo;
                return objectType == typeof(BusinessInfo) ? (object)form.BusinessInfo : form;
            }
        }

        // A conversion rule is given by its id (ConvertService.GetDefaultOrgId, BeforeDrawArgs), as the convert service loads it: the documents after it are
        // of its target form; a form's field by its key in the form named last before it (QueryGroupParameter.GroupField).
        // A JSON object giving members that its class lacks (a PageItem with a BillId) is of the one loaded class derived from it that has them all.
        // One of a loaded class made only through a constructor (BeforeDrawArgs, SqlParam) is made by the one whose parameters the members name most
        // (of those, the first with the fewest), each converted to its parameter's type in their order; the other members are set after.
        public class DerivedClassConverter : JsonConverter
        {
            private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, bool> HasDerived = new System.Collections.Concurrent.ConcurrentDictionary<Type, bool>();

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Kingdee.BOS.Core.Metadata.ConvertElement.ConvertRuleElement) || typeof(Field).IsAssignableFrom(objectType) || HasDerived.GetOrAdd(objectType, t => t.IsClass && !t.IsAbstract && !typeof(System.Collections.IEnumerable).IsAssignableFrom(t) && (t.GetConstructor(Type.EmptyTypes) == null
                    ? t.GetConstructors().Length > 0 && LoadedTypes.Value.Contains(t) : !t.IsSealed && LoadedTypes.Value.Any(d => d != t && t.IsAssignableFrom(d))));
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken json = JToken.Load(reader);
                if (json.Type == JTokenType.String && objectType == typeof(Kingdee.BOS.Core.Metadata.ConvertElement.ConvertRuleElement))
                {
                    Kingdee.BOS.Core.Metadata.ConvertElement.ConvertRuleElement rule = new Kingdee.BOS.App.Core.ConvertService().GetConvertRule(Start(), (string)json, false).Rule;
                    FormConverter.Named = ((FormMetadata)LoadForm(Start(), rule.TargetFormId)).BusinessInfo;
                    return rule;
                }
                if (json.Type == JTokenType.String && typeof(Field).IsAssignableFrom(objectType))
                {
                    return FormConverter.Named?.GetField((string)json) ?? throw new ArgumentException("no field " + json + " in the form the call names");
                }
                if (json.Type != JTokenType.Object)
                {
                    return json.ToObject(objectType);
                }
                JObject given = (JObject)json;
                Func<ParameterInfo, JToken> member = p => given.GetValue(p.Name, StringComparison.OrdinalIgnoreCase);
                ConstructorInfo made = objectType.GetConstructor(Type.EmptyTypes) != null ? null
                    : objectType.GetConstructors().OrderByDescending(c => c.GetParameters().Count(p => member(p) != null)).ThenBy(c => c.GetParameters().Length).First();
                object value = made == null ? Activator.CreateInstance(OneClass(objectType, given) ?? objectType)
                    : made.Invoke(made.GetParameters().Select(p => member(p) != null ? member(p).ToObject(p.ParameterType, serializer)
                        : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
                serializer.Populate(new JObject(given.Properties().Where(m => made == null || !made.GetParameters().Any(p => string.Equals(p.Name, m.Name, StringComparison.OrdinalIgnoreCase)))).CreateReader(), value);
                return value;
            }
        }

        // Prints a document as its values, property by property, and a document type by its name.
        public class DynamicObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(DynamicObject).IsAssignableFrom(objectType) || typeof(IDataEntityType).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                DynamicObject obj = value as DynamicObject;
                if (obj == null)
                {
                    writer.WriteValue(((IDataEntityType)value).Name);
                    return;
                }
                writer.WriteStartObject();
                foreach (DynamicProperty property in obj.DynamicObjectType.Properties)
                {
                    writer.WritePropertyName(property.Name);
                    serializer.Serialize(writer, property.GetValue(obj));
                }
                // One whose class holds its values in its own members (a bill track and its nodes) prints those, but the container it lies in.
                foreach (PropertyInfo member in obj.DynamicObjectType.Properties.Count > 0 ? new PropertyInfo[0]
                    : obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(p => p.Name != "Parent" && p.GetIndexParameters().Length == 0))
                {
                    writer.WritePropertyName(member.Name);
                    serializer.Serialize(writer, member.GetValue(obj));
                }
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
