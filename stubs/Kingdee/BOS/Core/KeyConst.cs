// Stand-in for the platform's Kingdee.BOS.Core.KeyConst: fixed keys and folder names of the application server.
namespace Kingdee.BOS.Core
{
    public static class KeyConst
    {
        // The server's folder for temporary files, below its base directory.
        public const string TEMPFILEPATH = "TempFilePath";

        // The user parameter key of the print page settings.
        public const string PRINTPAGESETTING_KEY = "PrintPageSetting";
    }
}
