// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.IFuncInterfacePlugIn: the plug-in of a function interface, asked when form metadata is saved or deleted.
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public interface IFuncInterfacePlugIn
    {
        // True when the metadata must implement the interface.
        bool MustImplementFuncInterface(AbstractBusinessMetadata metadata, BeforeSaveMetadataArgs e);

        // False stops the save.
        bool Check(AbstractBusinessMetadata metadata, BeforeSaveMetadataArgs e);

        void AfterSave(AfterSaveMetadataArgs e);

        void AfterDelete(AfterDeleteMetadataArgs e);
    }
}
