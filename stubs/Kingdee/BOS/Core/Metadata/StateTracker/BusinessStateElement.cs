// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StateTracker.BusinessStateElement: one state of a state tracker; its neighbours come from the tracker's links.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.StateTracker
{
    public class BusinessStateElement : Element
    {
        public StateTrackerElement Parent { get; set; }

        public DynamicProperty StateProperty { get; set; }

        private IEnumerable<StateLinkElement> Links
        {
            get { return this.Parent == null ? Enumerable.Empty<StateLinkElement>() : this.Parent.Links; }
        }

        public IEnumerable<BusinessStateElement> GetNextStates()
        {
            return this.Links.Where(l => l.SourceState == this).Select(l => l.TargetState).Distinct();
        }

        public IEnumerable<BusinessStateElement> GetNextStates(string linkGroup)
        {
            return this.Links.Where(l => l.SourceState == this && l.LinkGroup == linkGroup).Select(l => l.TargetState).Distinct();
        }

        public IEnumerable<BusinessStateElement> GetPreviousStates()
        {
            return this.Links.Where(l => l.TargetState == this).Select(l => l.SourceState).Distinct();
        }

        public Dictionary<string, BusinessStateElement> GetAllNextStates()
        {
            return Walk(s => s.GetNextStates());
        }

        public Dictionary<string, BusinessStateElement> GetAllPreviousStates()
        {
            return Walk(s => s.GetPreviousStates());
        }

        private Dictionary<string, BusinessStateElement> Walk(System.Func<BusinessStateElement, IEnumerable<BusinessStateElement>> step)
        {
            Dictionary<string, BusinessStateElement> result = new Dictionary<string, BusinessStateElement>();
            Queue<BusinessStateElement> queue = new Queue<BusinessStateElement>(step(this));
            while (queue.Count > 0)
            {
                BusinessStateElement state = queue.Dequeue();
                if (state == this || result.ContainsKey(state.Key))
                {
                    continue;
                }
                result.Add(state.Key, state);
                foreach (BusinessStateElement next in step(state))
                {
                    queue.Enqueue(next);
                }
            }
            return result;
        }
    }
}
