// Stand-in for the platform's Kingdee.BOS.AppServer.AppServerObject: the base of server-side objects that work in one caller's context.
namespace Kingdee.BOS.AppServer
{
    public class AppServerObject
    {
        public AppServerObject()
        {
        }

        public AppServerObject(Context ctx)
        {
            this.Context = ctx;
        }

        public Context Context { get; protected set; }
    }
}
