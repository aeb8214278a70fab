// Stand-in for the platform's Kingdee.XT.Open.Model.GroupSecretsInfo: the team secrets and system app secret returned for an administrator's login.
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.YunZhiJia;

namespace Kingdee.XT.Open.Model
{
    public class GroupSecretsInfo
    {
        public List<GroupSecret> resGroupSecrets { get; set; }

        public AppSecret sysAppSecret { get; set; }
    }
}
