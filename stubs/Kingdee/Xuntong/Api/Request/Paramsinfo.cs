// Stand-in for the platform's Kingdee.Xuntong.Api.Request.Paramsinfo: one receiver of a to-do or light-app push with its state.
using System.Collections.Generic;

namespace Kingdee.Xuntong.Api.Request
{
    public class Paramsinfo
    {
        public string openId { get; set; }

        public Statusinfo status { get; set; }
    }
}
