/*
 * Hands out increasing integers from one static counter, starting at 1.
 */
using Kingdee.BOS;
namespace Kingdee.BOS.App.Core.StateTracker
{
    internal class SequenceService
    {
        private static int currentId = 0;
        public static int GetSequence()
        {
            return ++SequenceService.currentId;
        }
    }
}
