// Stand-in for the platform's Kingdee.XT.Open.OpenAccessHelper: the mobile chat platform's open interface client, which reaches no server here; every call answers with an empty reply.
using System.Collections.Generic;
using Kingdee.XT.Open.Model;
using Kingdee.XT.Open.Result;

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

        // The account calls answer as the unreachable platform: a failed result.
        public PersonResult GetPerson(int type, string[] phones)
        {
            return new PersonResult { success = false, error = Unreachable, data = new List<PersonInfo>() };
        }

        public PersonResult GetAllPerson(int begin, int count)
        {
            return new PersonResult { success = false, error = Unreachable, data = new List<PersonInfo>() };
        }

        public DefaultResult AddPerson(List<PersonInfo> persons)
        {
            return new DefaultResult { success = false, error = Unreachable, data = new List<DefaultResult.MsgResult>() };
        }

        public DefaultResult UpdatePersonStatus(List<PersonStatusInfo> persons)
        {
            return new DefaultResult { success = false, error = Unreachable, data = new List<DefaultResult.MsgResult>() };
        }

        public DefaultResult<GroupSecretsInfo> GetNewkey(string userName, string password, string productId)
        {
            return new DefaultResult<GroupSecretsInfo> { success = false, error = Unreachable };
        }

        public DefaultResult<List<GroupSecret>> GetNewkey(string userName, string password)
        {
            return new DefaultResult<List<GroupSecret>> { success = false, error = Unreachable };
        }

        public DefaultResult<string> GetOldKey(string userName, string password)
        {
            return new DefaultResult<string> { success = false, error = Unreachable };
        }

        public DefaultResult<List<CompanyInfo>> GetAdminCompany(string userName, string password)
        {
            return new DefaultResult<List<CompanyInfo>> { success = false, error = Unreachable };
        }

        private const string Unreachable = "mobile chat platform unreachable";
    }
}
