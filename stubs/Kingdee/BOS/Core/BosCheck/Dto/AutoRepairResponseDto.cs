// Stand-in for the platform's Kingdee.BOS.Core.BosCheck.Dto.AutoRepairResponseDto: the answer of an automatic repair.
namespace Kingdee.BOS.Core.BosCheck.Dto
{
    public class AutoRepairResponseDto : ResponseDto
    {
        public int RepairedCount { get; set; }
    }
}
