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

        private List<TreeNode> _children;

        // The list is made when it is first read, so a node whose children were set to null can still take some.
        public List<TreeNode> children
        {
            get { return _children ?? (_children = new List<TreeNode>()); }
            set { _children = value; }
        }
    }
}
