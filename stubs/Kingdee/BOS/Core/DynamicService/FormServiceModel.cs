// Stand-in for the platform's Kingdee.BOS.Core.DynamicService.FormServiceModel: a dynamic service bound to an operation of a form, kept as a serialized data contract.
using System.Runtime.Serialization;

namespace Kingdee.BOS.Core.DynamicService
{
    [DataContract]
    public class FormServiceModel
    {
        [DataMember]
        public string ServiceId { get; set; }

        [DataMember]
        public string FormId { get; set; }

        [DataMember]
        public string OperationId { get; set; }

        [DataMember]
        public bool Status { get; set; }
    }
}
