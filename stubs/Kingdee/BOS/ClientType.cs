// Stand-in for the platform's Kingdee.BOS.ClientType: the kind of client a context serves.
namespace Kingdee.BOS
{
    public enum ClientType
    {
        WPF,
        Html,
        HTML = Html,
        HTML5,
        H5 = HTML5,
        Mobile,
        Pda,
        Portal,
        WebApi,
        OpenSearch
    }
}
