// Stand-in for the platform's Kingdee.BOS.Core.BosCheck.CheckTaskContext: what one running check task carries (context, settings, id, cancel token).
using System.Threading;

namespace Kingdee.BOS.Core.BosCheck
{
    public class CheckTaskContext
    {
        public Context Context { get; set; }

        public MetadataCheckSettings CheckSettings { get; set; }

        public string TaskId { get; set; }

        public CancellationToken Token { get; set; }

        public bool IsCancellationRequested()
        {
            return this.Token.IsCancellationRequested;
        }
    }
}
