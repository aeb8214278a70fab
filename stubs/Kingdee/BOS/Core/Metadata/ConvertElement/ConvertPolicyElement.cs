// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertPolicyElement: one policy of a conversion rule; it creates the library's runtime policy that handles it.
using System;
using System.Reflection;
using Kingdee.BOS.Core.BusinessPolicyModel;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public abstract class ConvertPolicyElement : Element
    {
        public ConvertRuleElement Rule { get; set; }

        public string AlertMessage { get; set; }

        // The runtime policy class of the service library that handles this element.
        protected abstract string PolicyClassName { get; }

        public virtual IBusinessPolicy CreateConvertPolicy()
        {
            Type type = Type.GetType(PolicyClassName + ",Kingdee.BOS.App.Core", true);
            return (IBusinessPolicy)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);
        }
    }
}
