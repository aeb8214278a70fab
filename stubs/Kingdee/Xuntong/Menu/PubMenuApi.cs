// Stand-in for the platform's Kingdee.Xuntong.Menu.PubMenuApi: the mobile chat platform's public-account interface, which no machine here reaches; every call fails as unreachable.
using System.Collections.Generic;
using System.Net;

namespace Kingdee.Xuntong.Menu
{
    public static class PubMenuApi
    {
        public static string yunzhijiaurl;

        public static bool CreateMenu(string mcode, string mid, string keyFile, string menuJson)
        {
            throw Unreachable();
        }

        public static string GetXTpubs(string mid)
        {
            throw Unreachable();
        }

        public static string CreatePub(string mcode, string mname, string pname, string pkey, string photoName, string photoBase64, string keyFile)
        {
            throw Unreachable();
        }

        public static string SetPubAdmin(string mid, string pubId, string pkey, List<string> sayIds, string ssb, string timestamp)
        {
            throw Unreachable();
        }

        public static string IsExistPubacc(string mid, string pubName)
        {
            throw Unreachable();
        }

        private static WebException Unreachable()
        {
            return new WebException("mobile chat platform unreachable: " + yunzhijiaurl);
        }
    }
}
