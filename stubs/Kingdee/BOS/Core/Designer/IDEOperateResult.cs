// Stand-in for the platform's Kingdee.BOS.Core.Designer.IDEOperateResult: what a designer's save of metadata tells back.
namespace Kingdee.BOS.Core.Designer
{
    public class IDEOperateResult
    {
        public bool IsSuccess { get; set; }

        public bool FuncResult { get; set; }

        public string MessageTitle { get; set; }

        public string MessageDetail { get; set; }
    }
}
