// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Enu_ModelType: model type ids of metadata (the numbers the library's own loads name).
namespace Kingdee.BOS.Core.Metadata
{
    public enum Enu_ModelType
    {
        WriteBack_model = 780,
        Convertrule_model = 790
    }
}
