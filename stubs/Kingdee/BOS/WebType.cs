// Stand-in for the platform's Kingdee.BOS.WebType: the kind of web service a context came through.
namespace Kingdee.BOS
{
    public enum WebType
    {
        BCL,
        H5
    }
}
