using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.FileServer.Core;
using Newtonsoft.Json.Linq;
using Xunit;

// FileServerService: file-server file records, made with the Context as the host does.
public class FileServerTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AFileRecordComesWithItsDirectoryAndAnUnknownIdGivesNothing()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FileServerFileInfo WHERE FFILEID LIKE 'f972%'; DELETE FROM T_BAS_FileserverDirInfo WHERE FFILESERVERDIRID = 'd97201';"
            + " INSERT INTO T_BAS_FileserverDirInfo (FFILESERVERDIRID, FDIRPATH, FTENANTDIR) VALUES ('d97201', '/srv/files', 't1');"
            + " INSERT INTO T_BAS_FileServerFileInfo (FFILEID, FFILENAME, FFILESERVERDIRID, FCREATEDATE, FFILESIZE, FISCOMPLETED) VALUES ('f97201', 'a.pdf', 'd97201', now(), 12, '1')");
        var files = (List<KDFile>)Program.Call("FileServerService", "GetKdFiles", JArray.Parse("[['f97201', 'f97202']]"));
        KDFile file = Assert.Single(files);
        Assert.Equal(".pdf", file.suffix);
        Assert.Equal(12, file.FileSize);
        Assert.Equal(System.IO.Path.Combine("/srv/files", "t1"), file.swfDirPath);
    }
}
