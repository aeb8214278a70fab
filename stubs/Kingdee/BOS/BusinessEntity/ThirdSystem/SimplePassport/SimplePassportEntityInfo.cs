// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.SimplePassport.SimplePassportEntityInfo: one link of a third-party simple passport.
namespace Kingdee.BOS.BusinessEntity.ThirdSystem.SimplePassport
{
    public class SimplePassportEntityInfo
    {
        public int fid { get; set; }

        public int fentity { get; set; }

        public int loginCount { get; set; }

        public int permitcount { get; set; }

        public string linkId { get; set; }

        public long timestamp { get; set; }
    }
}
