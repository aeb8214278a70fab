// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.EnumPlugInType: the kinds of plug-in (compiled class or Python script).
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public static class EnumPlugInType
    {
        public const int Class = 0;

        public const int Py = 1;
    }
}
