// Stand-in for the platform's Kingdee.BOS.Core.Cvp.Mk.AbstractCvpMkService: one masking rule applied to a value.
namespace Kingdee.BOS.Core.Cvp.Mk
{
    public abstract class AbstractCvpMkService
    {
        public CvpMkRuleDetail Rule { get; set; }

        public abstract object Execute(object value);
    }
}
