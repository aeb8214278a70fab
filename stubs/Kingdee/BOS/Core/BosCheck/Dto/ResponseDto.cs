// Stand-in for the platform's Kingdee.BOS.Core.BosCheck.Dto.ResponseDto: the answer of a check service call (0 is success, else a code and message).
namespace Kingdee.BOS.Core.BosCheck.Dto
{
    public class ResponseDto
    {
        public int Code { get; set; }

        public string Msg { get; set; }
    }
}
