// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintDynamicKey: names the property of a dynamic print item an expression reads by that name.
using System;

namespace Kingdee.BOS.Core.NotePrint
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrintDynamicKey : Attribute
    {
        public PrintDynamicKey(string key)
        {
            this.Key = key;
        }

        public string Key { get; private set; }
    }
}
