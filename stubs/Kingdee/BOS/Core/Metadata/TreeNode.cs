// Stand-in for the platform's Kingdee.BOS.Core.Metadata.TreeNode: a node of a tree shown to the client.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata
{
    public class TreeNode
    {
        public string id { get; set; }

        public string parentid { get; set; }

        public string text { get; set; }

        public string Name { get; set; }

        public string Number { get; set; }

        public string xtype { get; set; }

        public string cls { get; set; }

        public List<TreeNode> children { get; set; } = new List<TreeNode>();
    }
}
