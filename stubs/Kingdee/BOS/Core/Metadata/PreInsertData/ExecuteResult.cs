// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.ExecuteResult: how writing one pre-insert record went.
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class ExecuteResult
    {
        public bool IsError { get; set; }

        public string Message { get; set; }

        public string Path { get; set; }
    }
}
