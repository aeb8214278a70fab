// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ElementTypes: the element type numbers of forms (a form's element type is its model type).
namespace Kingdee.BOS.Core.Metadata
{
    public static class ElementTypes
    {
        public const int ELEMENT_TYPE_BILLFORM = 100;

        public const int ELEMENT_TYPE_BASEFORM = 400;
    }
}
