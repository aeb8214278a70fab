// Stand-in for the platform's Kingdee.BOS.Expression.SysFuncParser: the system functions a calculation formula may name; none are registered here, so every name is a field or a literal.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Expression
{
    public class SysFuncParser
    {
        private SysFuncParser()
        {
            this.MapMethods = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        // Function name (lower case) to the method that computes it.
        public Dictionary<string, string> MapMethods { get; private set; }

        public static SysFuncParser GetSysFuncParser(Context ctx)
        {
            return new SysFuncParser();
        }

        public object Execte(string methodName, object[] args)
        {
            throw new NotSupportedException("stand-in: SysFuncParser.Execte");
        }
    }
}
