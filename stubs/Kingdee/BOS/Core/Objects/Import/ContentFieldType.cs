// Stand-in for the platform's Kingdee.BOS.Core.Objects.Import.ContentFieldType: the companion columns of an import sheet ("F1#Name", "F1#Text").
namespace Kingdee.BOS.Core.Objects.Import
{
    public enum ContentFieldType
    {
        Name = 0,
        Text = 1
    }
}
