// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.BusinessflowModel: a business flow as the designer exchanges it (names, states, chart XML).
namespace Kingdee.BOS.Core.BusinessFlow
{
    public class BusinessflowModel
    {
        public string Id { get; set; }

        public LocaleValue Name { get; set; }

        public LocaleValue Description { get; set; }

        public string Number { get; set; }

        public string ObjectTypeId { get; set; }

        public string ObjectTypeName { get; set; }

        public int EnableStatus { get; set; }

        public int Status { get; set; }

        public string KernelXml { get; set; }

        public string DesignerXml { get; set; }
    }
}
