// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FluidSettingArgs: which fluid form setting of a target form is asked for.
namespace Kingdee.BOS.Core.Metadata
{
    public class FluidSettingArgs
    {
        public string TargetFormId { get; set; }

        public string TargetLayoutId { get; set; }

        public string RefrenceFormId { get; set; }

        public string BizType { get; set; }

        public string CustomKey { get; set; }

        // The user the setting belongs to; 0 for the current user.
        public long CreatorId { get; set; }

        public bool CurrentUserOnly { get; set; }

        public FluidSettingApplyTo ApplyTo { get; set; }
    }
}
