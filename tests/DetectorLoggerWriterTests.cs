using System.IO;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.EnvironmentDetect.Log;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Log;
using Newtonsoft.Json.Linq;
using Xunit;

// The environment detector's log writer: registered once with the detector's log manager, writing to the platform log under BAS.
public class DetectorLoggerWriterTests
{
    [Fact]
    public void TheWriterIsRegisteredAndItsWarningsAreLoggedAsInfo()
    {
        Program.Call("DetectorLoggerWriter", "Initialize", new JArray());
        Assert.True(LogWirterManager.IsExistsLogger("DetectorLoggerWriter"));
        string file = Path.GetTempFileName();
        string before = Logger.LogFile;
        Logger.LogFile = file;
        try
        {
            new DetectorLoggerWriter().Warn("t46 index rebuilt");
        }
        finally
        {
            Logger.LogFile = before;
        }
        Assert.Contains("INFO [BAS] t46 index rebuilt", File.ReadAllText(file));
        File.Delete(file);
    }
}
