/*
 * Builds, from a flat list of metadata nodes linked by BaseObjectId, the chain that one node
 * belongs to, and collects its members in a dictionary keyed by Id. The constructor finds the
 * start node case-insensitively. FindPreNodes then climbs parent by parent and makes each parent
 * the RootNode. FindNextNodes descends to children whose DevType is Extend and rewrites each
 * visited node's SubNodes. Flags set in the constructor and during the climb decide whether a
 * parent's children are reloaded from the list or the climbing node is only appended to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    internal class ObjectTypeTree
    {
        #region 预置属性

        Dictionary<string, MetaDataNode> _nodes;
        /// <summary>
        /// 是否Runtime
        /// </summary>
        bool _bRuntime;
        /// <summary>
        /// 是否支持并行扩展
        /// </summary>
        private bool supportParallelExtend;
        /// <summary>
        /// 是否继承节点树
        /// </summary>
        private bool _isInheritNode;
        /// <summary>
        /// 是否关联加载下级
        /// </summary>
        private bool _bLoadSubObject;
        /// <summary>
        /// Set once the climb in FindPreNodes reaches a non-Extend parent; from then on every
        /// higher parent has its Extend children reloaded by FindNextNodes.
        /// </summary>
        private bool _bMeetFirstNonExtendNode;

        public ObjectTypeTree LayoutObjectTree;
        #endregion

        #region 预置方法
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="isFindPreNode">只查找最终节点，不用查找父节点，比如WinForm.</param>
        public ObjectTypeTree(string id, List<MetaDataNode> allNodes, bool bRuntime, bool isFindPreNode = true, bool bLoadSubObject = false) : this(id, allNodes, bRuntime, isFindPreNode, bLoadSubObject, false)
        { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="bSupportParallelExtend">支持并行继承/扩展的场景，如果支持并行扩展的树，用这个为true</param>
        public ObjectTypeTree(string id, List<MetaDataNode> allNodes, bool bRuntime, bool isFindPreNode, bool bLoadSubObject, bool bSupportParallelExtend)
        {
            _bRuntime = bRuntime;
            _bLoadSubObject = bLoadSubObject;
            supportParallelExtend = bSupportParallelExtend;
            _nodes = new Dictionary<string, MetaDataNode>();
            // An unknown id leaves node null, so RootNode and FirstNonExtendNodeID stay null and
            // both searches return at once, leaving the tree empty.
            MetaDataNode node = allNodes.FirstOrDefault(p => p.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            RootNode = node;

            if (node != null && node.DevType != Enums.DevType.Extend.ToInt())
            {
                FirstNonExtendNodeID = node.Id.Clone().ToString();
            }
            if (node != null && node.DevType == Enums.DevType.Entend.ToInt())
            {
                _isInheritNode = true;
            }
            // Only FindPreNodes adds the start node itself; without it, only descendants reached
            // by FindNextNodes enter _nodes.
            if (isFindPreNode)
            {
                FindPreNodes(node, allNodes);
            }
            // FindNextNodes skips Ids already present, so it can run after the climb has filled
            // part of the dictionary.
            if (_bRuntime||_bLoadSubObject)
            {
                FindNextNodes(node, allNodes);
            }
        }

        #region 对外属性
        /// <summary>
        /// 获取树中包含的ID集合
        /// </summary>
        /// <returns></returns>
        public string[] GetNodeIds()
        {
            return this._nodes.Keys.ToArray();
        }
        /// <summary>
        /// 获取树中包含的非扩展节点ID集合
        /// </summary>
        /// <returns></returns>
        public string[] GetNonExtendNodeIds()
        {
            Dictionary<String, MetaDataNode> nodes = new Dictionary<String, MetaDataNode>();
            foreach (String key in this._nodes.Keys)
            {
                if (this._nodes[key].DevType != Enums.DevType.Extend.ToInt())
                {
                    nodes.Add(key, this._nodes[key]);
                }
            }
            // The temporary dictionary only filters; the result keeps the order in which _nodes
            // enumerates its keys.
            return nodes.Keys.ToArray();
        }
        /// <summary>
        /// 获取节点
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public MetaDataNode GetNode(string Id)
        {
            MetaDataNode item = null;
            // Keys are compared with the dictionary's default case-sensitive comparer, unlike the
            // case-insensitive matching used on the node list; a missing Id yields null.
            this._nodes.TryGetValue(Id, out item);
            return item;
        }
        /// <summary>
        /// 当前树中第一个非扩展节点
        /// </summary>
        public string FirstNonExtendNodeID
        {
            private set;
            get;
        }
        /// <summary>
        /// 根节点
        /// </summary>
        public MetaDataNode RootNode
        {
            private set;
            get;
        }
        public Dictionary<string, MetaDataNode> Nodes
        {
            get { return _nodes; }
        }
        #endregion

        #region 内部方法
        private void FindNextNodes(MetaDataNode currentnode, List<MetaDataNode> listNodes)
        {
            if (currentnode == null || string.IsNullOrWhiteSpace(currentnode.Id))
                return;

            if (supportParallelExtend)
            {   //可能有多个业务范围内的子节点
                // Each call replaces SubNodes with the Extend children found in the list, so
                // children appended earlier by FindPreNodes are discarded and rebuilt; only the
                // parallel mode orders them by Seq.
                currentnode.SubNodes = listNodes
                    .Where(p => p.BaseObjectId != null && p.BaseObjectId.Equals(currentnode.Id, StringComparison.OrdinalIgnoreCase)
                    && p.DevType == Enums.DevType.Extend.ToInt())
                    .OrderBy(node => node.Seq).ToList();
            }
            else
            {   //一个对象节点只能有一个继承节点
                currentnode.SubNodes = listNodes
                    .Where(p => p.BaseObjectId != null && p.BaseObjectId.Equals(currentnode.Id, StringComparison.OrdinalIgnoreCase)
                        && p.DevType == Enums.DevType.Extend.ToInt()).ToList();
            }
            // Depth-first: each child is recorded, then its own Extend children are searched
            // before the next sibling.
            foreach (var node in currentnode.SubNodes)
            {
                if (!Nodes.Keys.Contains(node.Id))
                    Nodes.Add(node.Id, node);

                this.FindNextNodes(node, listNodes);
            }
        }
        private void FindPreNodes(MetaDataNode currentnode, List<MetaDataNode> listNodes)
        {
            if (currentnode == null || string.IsNullOrWhiteSpace(currentnode.Id))
            {
                return;
            }
            else
            {   //加入此节点
                // Each node on the climb is recorded before its parent is looked up, so after a
                // climb the start node is always in Nodes.
                Nodes.Add(currentnode.Id, currentnode);
            }
            if (string.IsNullOrWhiteSpace(currentnode.BaseObjectId))
            {
                return;
            }
            //查找父节点
            MetaDataNode node = listNodes.FirstOrDefault(t => t.Id.Equals(currentnode.BaseObjectId, StringComparison.OrdinalIgnoreCase));
            if (node == null)
            {
                return;
            }
            // Only a non-Extend node is linked to its parent through PrevNode, whose setter also
            // points the parent's NextNode back at it.
            if (currentnode.DevType != Enums.DevType.Extend.ToInt())
            {
                currentnode.PrevNode = node;
            }
            if (node.DevType != Enums.DevType.Extend.ToInt() && ObjectUtils.IsNullOrEmpty(this.FirstNonExtendNodeID))
            {
                this.FirstNonExtendNodeID = node.Id.Clone().ToString();
            }
            //往下找到最终节点,查询buildmetadata模式一般是要最顶层节点才查继承了
            if (_bRuntime || _bMeetFirstNonExtendNode || (!_bRuntime && _isInheritNode) || _bLoadSubObject)
            {
                this.FindNextNodes(node, listNodes);
            }
            else if (currentnode.DevType == Kingdee.BOS.Enums.DevType.Extend.ToInt())
            {
                // Appends just the climbing node, so the parent lists only the path without
                // loading its other Extend children.
                node.SubNodes.Add(currentnode);
            }

            // The root moves up with every parent found, so it ends as the topmost ancestor
            // present in the list.
            RootNode = node;
            if (node.DevType != Enums.DevType.Extend.ToInt())
            {
                _bMeetFirstNonExtendNode = true;
            }
            FindPreNodes(node, listNodes);
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// 对象配置信息
    /// </summary>
    public class MetaDataNode
    {
        /// <summary>
        /// Backing field so the PrevNode setter can also set the reverse NextNode link.
        /// </summary>
        private MetaDataNode _PrevNode;
        /// <summary>
        /// 构造函数
        /// </summary>
        public MetaDataNode()
        {
            // Created here so FindPreNodes can append to SubNodes of any node without a null
            // check.
            SubNodes = new List<MetaDataNode>();
            KernelXmlLang = new LocaleValue();
        }
        public MetaDataNode(string id) : this()
        {
            Id = id;
        }
        /// <summary>
        /// 不支持多语言的主键
        /// </summary>
        public string KernelXml { get; set; }
        /// <summary>
        /// 支持多语言的主键
        /// </summary>
        public LocaleValue KernelXmlLang { get; set; }
        /// <summary>
        /// 反射缓存中的父类
        /// </summary>
        public MetaDataNode PrevNode
        {
            get
            {
                return this._PrevNode;
            }
            set
            {
                this._PrevNode = value;
                // Sets the back link on the new parent, so the assigned value must not be null.
                this._PrevNode.NextNode = this;
            }
        }
        /// <summary>
        /// 反射缓存中的子类
        /// </summary>
        public MetaDataNode NextNode { get; set; }
        /// <summary>
        /// 子类列表
        /// </summary>
        public List<MetaDataNode> SubNodes
        {
            // Holds Extend children; FindNextNodes replaces the whole list while FindPreNodes
            // appends to it.
            get;
            set;
        }
        /// <summary>
        /// 元数据ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 父类ID
        /// </summary>
        public string BaseObjectId { get; set; }
        /// <summary>
        /// 继承类型
        /// </summary>
        public int DevType { get; set; }
        /// <summary>
        /// 继承公司序号
        /// </summary>
        public int Seq { get; set; }
    }
}
