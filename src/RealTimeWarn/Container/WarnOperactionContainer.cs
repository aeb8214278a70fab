/*
 * Maps operation ids to operation codes in a dictionary. Lookups give null for unknown ids, Add
 * rejects duplicates, and AddOrUpdate overwrites.
 */
using Kingdee.BOS.Orm;
using System;
using System.Collections.Generic;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Container
{
    /// <summary>
    /// 操作类型容器
    /// </summary>
    public class WarnOperactionContainer
    {
        private Dictionary<string, string> _operactions;

        public WarnOperactionContainer()
        {
            // The default constructor matches ids case-insensitively with the invariant culture,
            // so "Save" and "SAVE" are one key.
            _operactions = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        }

        public WarnOperactionContainer(Dictionary<string, string> operactions)
        {
            // The caller's dictionary is stored as given, comparer included. Later changes made
            // through either reference are seen by both.
            _operactions = operactions;
        }

        public string GetOperactionCode(string operactionId)
        {
            var key = operactionId;
            string value;
            if (_operactions.TryGetValue(key, out value))
            {
                return value;
            }

            // An unknown id returns null rather than throwing.
            return null;
        }

        public void Add(string operactionId, string operactionCode)
        {
            var key = operactionId;
            // Dictionary.Add throws ArgumentException if the id is already present.
            _operactions.Add(key, operactionCode);
        }

        public void AddOrUpdate(string operactionId, string operactionCode)
        {
            var key = operactionId;
            // Removing before adding makes this replace an existing code instead of throwing as
            // Add does.
            if (_operactions.ContainsKey(key))
            {
                _operactions.Remove(key);
            }

            _operactions.Add(key, operactionCode);
        }
    }
}
