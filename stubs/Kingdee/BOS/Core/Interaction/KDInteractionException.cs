// Stand-in for the platform's Kingdee.BOS.Core.Interaction.KDInteractionException: thrown when an operation needs its caller to confirm something.
using System;

namespace Kingdee.BOS.Core.Interaction
{
    public class KDInteractionException : Exception
    {
        public KDInteractionException(InteractionContext interactionContext, string sponsor)
            : base(interactionContext == null ? null : interactionContext.SimpleMessage)
        {
            this.InteractionContext = interactionContext;
            this.Sponsor = sponsor;
        }

        public InteractionContext InteractionContext { get; private set; }

        public string Sponsor { get; private set; }
    }
}
