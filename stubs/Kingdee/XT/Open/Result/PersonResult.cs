// Stand-in for the platform's Kingdee.XT.Open.Result.PersonResult: the mobile chat platform's answer to an account query.
using System.Collections.Generic;
using Kingdee.XT.Open.Model;

namespace Kingdee.XT.Open.Result
{
    public class PersonResult
    {
        public bool success { get; set; }

        public string error { get; set; }

        public string errorCode { get; set; }

        public List<PersonInfo> data { get; set; }
    }
}
