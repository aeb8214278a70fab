// Stand-in for the platform's Kingdee.BOS.Core.BusinessPolicyModel.BusinessPolicyEngine: runs the logical units of every policy for one stage, passing values between them through the option's variables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kingdee.BOS.Core.BusinessPolicyModel.LogicalUnitEntity;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.BusinessPolicyModel
{
    public class BusinessPolicyEngine
    {
        private readonly List<IBusinessPolicy> _policies;
        private readonly string _stage;

        // The declared input and output variables only document what the caller sets and reads;
        // units take and leave their values in the option by property name.
        public BusinessPolicyEngine(IEnumerable<IBusinessPolicy> policies, string stage, Dictionary<string, Type> inputTypes, Dictionary<string, Type> outputTypes)
        {
            _policies = policies == null ? new List<IBusinessPolicy>() : policies.Where(p => p != null).ToList();
            _stage = stage;
        }

        private sealed class Step
        {
            public AbstractLogicalUnit Unit;
            public List<PropertyInfo> Inputs = new List<PropertyInfo>();
            public List<PropertyInfo> Outputs = new List<PropertyInfo>();
            public HashSet<string> In = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public HashSet<string> Out = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public HashSet<Step> After = new HashSet<Step>();
        }

        // Units run in the order their data needs: a unit that only writes a variable runs before the
        // units that read it, a unit that reads and writes it runs before those that only read it
        // (unless that would close a loop), and otherwise policies and units keep their declared order.
        public void Do(OperateOption option)
        {
            List<Step> steps = new List<Step>();
            foreach (IBusinessPolicy policy in _policies)
            {
                LogicalUnitCollection units = policy.GetLogicalUnits(_stage);
                if (units == null)
                {
                    continue;
                }
                foreach (AbstractLogicalUnit unit in units.Where(u => u != null))
                {
                    Step step = new Step { Unit = unit };
                    foreach (PropertyInfo p in unit.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (p.IsDefined(typeof(InputPropertyAttribute), true) && p.CanWrite)
                        {
                            step.Inputs.Add(p);
                            step.In.Add(p.Name);
                        }
                        if (p.IsDefined(typeof(OutputPropertyAttribute), true) && p.CanRead)
                        {
                            step.Outputs.Add(p);
                            step.Out.Add(p.Name);
                        }
                    }
                    steps.Add(step);
                }
            }
            foreach (Step step in Order(steps))
            {
                Run(step, option);
            }
        }

        private static List<Step> Order(List<Step> steps)
        {
            foreach (Step reader in steps)
            {
                foreach (string name in reader.In)
                {
                    foreach (Step creator in steps.Where(s => s != reader && s.Out.Contains(name) && !s.In.Contains(name)))
                    {
                        reader.After.Add(creator);
                    }
                }
            }
            HashSet<string> names = new HashSet<string>(steps.SelectMany(s => s.Out), StringComparer.OrdinalIgnoreCase);
            foreach (string name in names)
            {
                foreach (Step reader in steps.Where(s => s.In.Contains(name) && !s.Out.Contains(name)))
                {
                    foreach (Step modifier in steps.Where(s => s.In.Contains(name) && s.Out.Contains(name)))
                    {
                        AddUnlessLoop(modifier, reader);
                    }
                }
            }
            foreach (string name in names)
            {
                List<Step> modifiers = steps.Where(s => s.In.Contains(name) && s.Out.Contains(name)).ToList();
                for (int i = 1; i < modifiers.Count; i++)
                {
                    AddUnlessLoop(modifiers[i - 1], modifiers[i]);
                }
            }
            List<Step> ordered = new List<Step>();
            HashSet<Step> done = new HashSet<Step>();
            while (ordered.Count < steps.Count)
            {
                Step next = steps.FirstOrDefault(s => !done.Contains(s) && s.After.All(done.Contains))
                    ?? steps.First(s => !done.Contains(s));
                done.Add(next);
                ordered.Add(next);
            }
            return ordered;
        }

        private static void AddUnlessLoop(Step first, Step then)
        {
            if (first != then && !Reaches(first, then))
            {
                then.After.Add(first);
            }
        }

        // True when 'from' already has to run after 'to'.
        private static bool Reaches(Step from, Step to)
        {
            Stack<Step> stack = new Stack<Step>(from.After);
            HashSet<Step> seen = new HashSet<Step>();
            while (stack.Count > 0)
            {
                Step s = stack.Pop();
                if (s == to)
                {
                    return true;
                }
                if (seen.Add(s))
                {
                    foreach (Step a in s.After)
                    {
                        stack.Push(a);
                    }
                }
            }
            return false;
        }

        private static void Run(Step step, OperateOption option)
        {
            foreach (PropertyInfo p in step.Inputs)
            {
                object value;
                if (!option.TryGetVariableValue<object>(p.Name, out value))
                {
                    continue;
                }
                if (value == null)
                {
                    if (!p.PropertyType.IsValueType || Nullable.GetUnderlyingType(p.PropertyType) != null)
                    {
                        p.SetValue(step.Unit, null, null);
                    }
                }
                else if (p.PropertyType.IsInstanceOfType(value))
                {
                    p.SetValue(step.Unit, value, null);
                }
                else if (value is IConvertible)
                {
                    Type target = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    p.SetValue(step.Unit, target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target), null);
                }
            }
            step.Unit.Do();
            foreach (PropertyInfo p in step.Outputs)
            {
                option.SetVariableValue(p.Name, p.GetValue(step.Unit, null));
            }
        }
    }
}
