// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.FlowElement: a business-flow chart: its nodes and the lines between them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    [DataEntityType]
    public class FlowElement : Element
    {
        // The flow's id (its version's id) is stored with the chart.
        [SimpleProperty]
        public new string Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        [SimpleProperty]
        public string ObjectTypeId { get; set; }

        [CollectionProperty]
        public List<NodeElement> Nodes { get; set; } = new List<NodeElement>();

        [CollectionProperty]
        public List<LineElement> Lines { get; set; } = new List<LineElement>();

        // The nodes standing for the form.
        public bool TryGetNode(string formId, out List<NodeElement> nodes)
        {
            nodes = this.Nodes.Where(n => string.Equals(n.GetKey(), formId, StringComparison.OrdinalIgnoreCase)).ToList();
            return nodes.Count > 0;
        }

        // The node of that id.
        public bool TryGetNode(string nodeId, ref NodeElement node)
        {
            NodeElement found = this.Nodes.FirstOrDefault(n => n.NodeId == nodeId);
            if (found != null)
            {
                node = found;
            }
            return found != null;
        }

        // The flow a bill made along the line belongs to: this flow, when the line and its target node are in it.
        public bool TryGetTargetBillFlowId(LineElement line, ref string flowId)
        {
            if (line == null || !this.Lines.Any(l => l.LineId == line.LineId) || !this.Nodes.Any(n => n.NodeId == line.TargetNodeId))
            {
                return false;
            }
            flowId = this.Id;
            return true;
        }

        public bool TryGetLine(string sourceNodeId, string targetNodeId, out LineElement line)
        {
            line = this.Lines.FirstOrDefault(l => l.SourceNodeId == sourceNodeId && l.TargetNodeId == targetNodeId);
            return line != null;
        }

        public bool TryGetLine(int lineId, ref LineElement line)
        {
            LineElement found = this.Lines.FirstOrDefault(l => l.LineId == lineId);
            if (found != null)
            {
                line = found;
            }
            return found != null;
        }

        // The nodes the node's lines lead to.
        public List<NodeElement> GetTargetLinkFromMe(string nodeId)
        {
            HashSet<string> targets = new HashSet<string>(this.Lines.Where(l => l.SourceNodeId == nodeId).Select(l => l.TargetNodeId));
            return this.Nodes.Where(n => targets.Contains(n.NodeId)).ToList();
        }

        // The nodes no line leaves.
        public List<NodeElement> GetLastNodes()
        {
            HashSet<string> sources = new HashSet<string>(this.Lines.Select(l => l.SourceNodeId));
            return this.Nodes.Where(n => !sources.Contains(n.NodeId)).ToList();
        }

        // The serializer of charts: it knows the chart, its lines and its kinds of node.
        public static DcxmlSerializer GetDcxmlSerializer()
        {
            return new DcxmlSerializer(new FlowBinder());
        }

        private sealed class FlowBinder : DcxmlBinder
        {
            private readonly Dictionary<string, IDataEntityType> _types = new Type[]
            {
                typeof(FlowElement), typeof(NodeElement), typeof(BillNodeElement), typeof(PartnerFlowNodeElement), typeof(LineElement)
            }.Select(t => OrmUtils.GetDataEntityType(t)).ToDictionary(t => t.Name);

            public override bool TryBindToType(string elementName, IDictionary<string, string> attributes, out IDataEntityType result)
            {
                return _types.TryGetValue(elementName, out result);
            }
        }

        // The text a base64 string holds (UTF-8); a text that is not base64 is returned as it is.
        public static string DeserializeFromBase64(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return value;
            }
        }
    }
}
