// Stand-in for the platform's Kingdee.Xuntong.Api.SingleTextInfo: a single text card to push through a public account.
using System.Collections.Generic;

namespace Kingdee.Xuntong.Api
{
    public class SingleTextInfo
    {
        public string Date { get; set; }

        public string Text { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public List<string> Users { get; set; }

        public string Zip { get; set; }
    }
}
