// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.FileServerField: a field holding a file on the file server.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class FileServerField : Field
    {
        public string ExDownLoadUrl { get; set; }
    }
}
