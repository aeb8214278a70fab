// Stand-in for the platform's Kingdee.BOS.Core.InputOutput.IBeforeImportDataPlugIn: a plug-in run on staged rows before they are imported.
namespace Kingdee.BOS.Core.InputOutput
{
    public interface IBeforeImportDataPlugIn
    {
        void BeforeImport(Context ctx, BeforeImportDataServiceEventArg e);
    }
}
