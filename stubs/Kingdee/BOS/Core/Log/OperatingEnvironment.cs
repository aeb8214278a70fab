// Stand-in for the platform's Kingdee.BOS.Core.Log.OperatingEnvironment: where a logged operation came from.
namespace Kingdee.BOS.Core.Log
{
    public enum OperatingEnvironment
    {
        Client,
        Web,
        MobileBrowser,
        Service,
        Server,
        SERVER,
        System,
        BIZ,
        BizOperate,
        BackendFunction,
        Foreground,
        OuterInclude,
        JDXT
    }
}
