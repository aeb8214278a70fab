// Stand-in for the platform's Kingdee.BOS.Core.Enums.EnumLookUpType: the kinds of look-up of a look-up field (ILookUpField.LookUpType); the numbers are this stand-in's own.
namespace Kingdee.BOS.Core.Enums
{
    public enum EnumLookUpType
    {
        // The look-up reads the records of the form a field names.
        EnumLookUpByField = 1
    }
}
