// Stand-in for the platform's Kingdee.Xuntong.Api.Request.Statusinfo: the read and done marks of a pushed to-do.
using System.Collections.Generic;

namespace Kingdee.Xuntong.Api.Request
{
    public class Statusinfo
    {
        public string READ { get; set; }

        public string DO { get; set; }
    }
}
