// Stand-in for the platform's Kingdee.XT.Open.OpenAccessHelper: the mobile chat platform's open interface client, which reaches no server here; every call answers with an empty reply.
using Kingdee.XT.Open.Model;

namespace Kingdee.XT.Open
{
    public class OpenAccessHelper
    {
        public OpenAccessHelper(string eid, string keyFilePath, string serverUrl)
        {
        }

        public string GetTicket(IMSDKGetTicketParaInfo ticketInfo)
        {
            return string.Empty;
        }

        public string GetTeamName(string ticket)
        {
            return string.Empty;
        }

        public string GetAllSupplier(int begin, long time, int count)
        {
            return string.Empty;
        }

        public string GetSupplierCharge(string suppliersCode, long time)
        {
            return string.Empty;
        }

        public string GetSupplierContact(string suppliersCode, long time)
        {
            return string.Empty;
        }
    }
}
