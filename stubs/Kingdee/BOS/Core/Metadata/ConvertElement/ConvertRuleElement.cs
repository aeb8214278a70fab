// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertRuleElement: a conversion rule from a source form to a target form and its policies.
using System;
using System.Collections.ObjectModel;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertRuleElement : Element
    {
        public ConvertRuleElement()
        {
            this.Policies = new PolicyCollection(this);
        }

        public string SourceFormId { get; set; }

        public string TargetFormId { get; set; }

        public bool Status { get; set; }

        public bool IsDefault { get; set; }

        // Whether the rule is hidden from the choice of rules.
        public bool Invisible { get; set; }

        public bool FreePush { get; set; }

        public bool EnabledTakeFailTip { get; set; }

        public ConvertRuleType ConvertType { get; set; }

        // The path the rule belongs to.
        public ConvertRulePath Path { get; set; }

        public PolicyCollection Policies { get; private set; }

        // Policies added to a rule point back at it.
        [Serializable]
        public class PolicyCollection : Collection<ConvertPolicyElement>
        {
            private readonly ConvertRuleElement _rule;

            public PolicyCollection(ConvertRuleElement rule)
            {
                _rule = rule;
            }

            protected override void InsertItem(int index, ConvertPolicyElement item)
            {
                if (item != null)
                {
                    item.Rule = _rule;
                }
                base.InsertItem(index, item);
            }

            protected override void SetItem(int index, ConvertPolicyElement item)
            {
                if (item != null)
                {
                    item.Rule = _rule;
                }
                base.SetItem(index, item);
            }
        }
    }
}
