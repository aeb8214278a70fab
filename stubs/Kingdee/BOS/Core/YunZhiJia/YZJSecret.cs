// Stand-in for the platform's Kingdee.BOS.Core.YunZhiJia.YZJSecret: the names (aliases) of the team secrets asked of the mobile chat platform.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.YunZhiJia
{
    public static class YZJSecret
    {
        // The aliases this library maps to YZJKeyInfo fields.
        public static List<string> Alias
        {
            get
            {
                return new List<string>
                {
                    "groupsecret_resource_openimport_r",
                    "groupsecret_resource_openimport_rw",
                    "groupsecret_resource_attendance",
                    "cloudwork_newwork",
                    "groupsecret_resource_docrest",
                    "groupsecret_media_billing_boot",
                    "groupsecret_resource_linkapp",
                    "groupsecret_resource_xtinterface",
                    "groupsecret_resource_open_linkspace",
                    "groupsecret_sso_auth"
                };
            }
        }
    }
}
