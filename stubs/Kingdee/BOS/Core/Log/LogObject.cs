// Stand-in for the platform's Kingdee.BOS.Core.Log.LogObject: one entry of the operation log.
namespace Kingdee.BOS.Core.Log
{
    public class LogObject
    {
        public string ObjectTypeId { get; set; }

        public string SubSystemId { get; set; }

        public string OperateName { get; set; }

        public string Description { get; set; }

        public string pkValue { get; set; }

        public long BizOrgId { get; set; }

        public string EncodeId { get; set; }

        public OperatingEnvironment Environment { get; set; }
    }
}
