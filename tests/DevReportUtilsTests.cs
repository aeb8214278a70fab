using System.Net;
using System.Text;
using System.Threading.Tasks;
using Kingdee.BOS;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// DevReportUtils, the helpers of developer reports, as the host calls them by class name: an image field's bytes from a web address.
public class DevReportUtilsTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AnImageAtAWebAddressIsDownloadedOnceAndAFailedDownloadGivesNothing()
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:18743/");
        listener.Start();
        Task serve = Task.Run(() =>
        {
            HttpListenerContext request = listener.GetContext();
            byte[] body = Encoding.ASCII.GetBytes("PNGDATA43");
            request.Response.OutputStream.Write(body, 0, body.Length);
            request.Response.Close();
        });
        string url = "http://127.0.0.1:18743/a" + System.Guid.NewGuid().ToString("N") + ".png";
        Assert.Equal("PNGDATA43", Encoding.ASCII.GetString((byte[])Program.Call("DevReportUtils", "GetImageByte", new JArray(url))));
        serve.Wait();
        listener.Stop();
        Assert.Equal("PNGDATA43", Encoding.ASCII.GetString((byte[])Program.Call("DevReportUtils", "GetImageByte", new JArray(url))));
        Assert.Null(Program.Call("DevReportUtils", "GetImageByte", new JArray("http://127.0.0.1:9/x.png")));
        Assert.Null(Program.Call("DevReportUtils", "GetImageByte", new JArray(JValue.CreateNull())));
    }
}
