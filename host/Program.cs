// The start: does the application server's part for this library, serving one request from the command line:
// AppServer.exe <contract or class name> <method> [JSON array of the arguments after the Context].
namespace Kingdee.BOS.App.Host
{
    using System;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Contracts;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Npgsql;

    public static class Program
    {
        private static readonly object StartLock = new object();

        private static Context context;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: AppServer.exe <contract or class> <method> [json array of arguments]");
                return 2;
            }
            try
            {
                object result = Call(args[0], args[1], args.Length > 2 ? JArray.Parse(args[2]) : new JArray());
                Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented,
                    new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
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
                    new[] { "Kingdee.BOS.App.Security", "Kingdee.BOS.Web", "Kingdee.K3.BD.App.Core" }.Contains(new AssemblyName(e.Name).Name) ? typeof(Context).Assembly : null;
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
                }
                KeyValueConfigurationCollection settings = config.AppSettings.Settings;
                context = new Context
                {
                    DBId = new NpgsqlConnectionStringBuilder(DBUtils.ConnectionString).Database,
                    UserId = long.Parse(settings["UserId"].Value),
                    UserName = settings["UserName"].Value,
                    UserLocale = new CultureInfo(int.Parse(settings["Locale"].Value))
                };
                return context;
            }
        }

        // A contract resolves through ServiceFactory; a class name is the class of Kingdee.BOS.App.Core of that name.
        public static object GetService(string name, Context ctx)
        {
            Type[] types = Assembly.Load("Kingdee.BOS.App.Core").GetTypes();
            Type cls = types.FirstOrDefault(t => t.IsClass && !t.IsAbstract && (t.Name == name || t.FullName == name));
            if (cls != null)
            {
                return Activator.CreateInstance(cls);
            }
            Type contract = types.SelectMany(t => t.GetInterfaces()).FirstOrDefault(i => i.Name == name || i.FullName == name);
            if (contract == null)
            {
                throw new ArgumentException("no service or contract named " + name);
            }
            return typeof(ServiceFactory).GetMethod("GetService").MakeGenericMethod(contract).Invoke(null, new object[] { ctx });
        }

        // Calls the method of that name whose parameters after the Context take the arguments.
        public static object Call(string service, string method, JArray args)
        {
            Context ctx = Start();
            object target = GetService(service, ctx);
            foreach (MethodInfo m in target.GetType().GetMethods().Where(m => m.Name == method && m.GetParameters().Length == args.Count + 1))
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] values = new object[ps.Length];
                values[0] = ctx;
                try
                {
                    for (int i = 1; i < ps.Length; i++)
                    {
                        values[i] = args[i - 1].ToObject(ps[i].ParameterType);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
                return m.Invoke(target, values);
            }
            throw new MissingMethodException(target.GetType().FullName, method);
        }
    }
}
