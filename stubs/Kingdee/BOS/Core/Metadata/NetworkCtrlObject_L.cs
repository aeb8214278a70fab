// Stand-in for the platform's Kingdee.BOS.Core.Metadata.NetworkCtrlObject_L: the name and description of a network control object in one language (a row of T_BAS_NETWORKCTRLOBJECT_L).
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    [DataEntityType(Alias = "T_BAS_NETWORKCTRLOBJECT_L")]
    public class NetworkCtrlObject_L
    {
        [SimpleProperty(IsPrimaryKey = true, Alias = "FPKID")]
        public string PKId { get; set; }

        public string PkId
        {
            get { return this.PKId; }
            set { this.PKId = value; }
        }

        [SimpleProperty(Alias = "FID")]
        public string Id { get; set; }

        [SimpleProperty(Alias = "FLOCALEID")]
        public int LocaleId { get; set; }

        [SimpleProperty(Alias = "FNAME")]
        public string NetCtrlName { get; set; }

        [SimpleProperty(Alias = "FDESCRIPTION")]
        public string Description { get; set; }
    }
}
