// Stand-in for the platform's Kingdee.BOS.Core.CodeRule.ElementType: the numbers of the kinds of forms bill numbering tells apart (beside ElementMetadata.ElementType, the element kind class).
namespace Kingdee.BOS.Core.CodeRule
{
    public class ElementType
    {
        // A bill form (ElementTypes.ELEMENT_TYPE_BILLFORM).
        public const int ELE_BILL = 100;

        // A bar code bill form; the number is this stand-in's own.
        public const int ELE_BARCODEBILL = 101;
    }
}
