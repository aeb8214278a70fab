// Stand-in for the platform's client description carried by Kingdee.BOS.Context.
namespace Kingdee.BOS
{
    public class ClientInfo
    {
        public ClientType ClientType { get; set; }

        public string IpAddress { get; set; }
    }
}
