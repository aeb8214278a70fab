// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Element: the base of the business elements of a metadata (form, entity, field, operation ...).
namespace Kingdee.BOS.Core.Metadata
{
    public class Element : AbstractElement
    {
    }
}
