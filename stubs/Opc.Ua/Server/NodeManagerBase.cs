// Stand-in for the OPC UA server library's Opc.Ua.Server.IServerInternal and NodeManagerBase: the node manager keeps
// its nodes in memory by NodeId. FindDeviceNode/AddDeviceNode/RemoveDeviceNode are the names PeldenorOPCNodeManager
// calls (the stack calls them FindPredefinedNode/AddPredefinedNode/RemovePredefinedNode).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua.Server
{
    public interface IServerInternal
    {
        NamespaceTable NamespaceUris { get; }
    }

    public abstract class NodeManagerBase : INodeIdFactory
    {
        private readonly Dictionary<NodeId, NodeState> _nodes = new Dictionary<NodeId, NodeState>();
        private readonly List<BaseTypeState> _typeTree = new List<BaseTypeState>();
        private IList<string> _namespaceUris = new List<string>();
        private long _lastId;

        protected NodeManagerBase(IServerInternal server)
        {
            Server = server;
            SystemContext = new SystemContext { NodeIdFactory = this, NamespaceUris = server.NamespaceUris };
        }

        public IServerInternal Server { get; private set; }

        public SystemContext SystemContext { get; private set; }

        /// <summary>
        /// The namespaces this manager owns; setting them adds them to the server's table.
        /// </summary>
        public IEnumerable<string> NamespaceUris
        {
            get { return _namespaceUris; }
            protected set
            {
                _namespaceUris = value.ToList();
                foreach (var uri in _namespaceUris)
                    Server.NamespaceUris.GetIndexOrAppend(uri);
            }
        }

        public IEnumerable<BaseTypeState> TypeTree
        {
            get { lock (_nodes) return _typeTree.ToList(); }
        }

        /// <summary>
        /// A numeric id in the manager's first namespace.
        /// </summary>
        public virtual NodeId New(ISystemContext context, NodeState node)
        {
            return new NodeId(Utils.IncrementIdentifier(ref _lastId), Server.NamespaceUris.GetIndexOrAppend(_namespaceUris[0]));
        }

        /// <summary>
        /// Fills the address space with the predefined nodes.
        /// </summary>
        public virtual void CreateAddressSpace()
        {
            foreach (var node in LoadPredefinedNodes(SystemContext))
                AddDeviceNode(SystemContext, node);
        }

        protected virtual NodeStateCollection LoadPredefinedNodes(ISystemContext context)
        {
            return new NodeStateCollection();
        }

        public NodeState Find(NodeId nodeId)
        {
            NodeState node = null;
            lock (_nodes)
            {
                if (nodeId != null)
                    _nodes.TryGetValue(nodeId, out node);
            }
            return node;
        }

        protected NodeState FindDeviceNode(NodeId nodeId, Type expectedType)
        {
            NodeState node = Find(nodeId);
            return node != null && expectedType.IsInstanceOfType(node) ? node : null;
        }

        /// <summary>
        /// Adds the node and its children to the address space.
        /// </summary>
        protected void AddDeviceNode(ISystemContext context, NodeState node)
        {
            lock (_nodes)
            {
                _nodes[node.NodeId] = node;
            }
            foreach (var child in node.GetChildren())
                AddDeviceNode(context, child);
        }

        /// <summary>
        /// Removes the node and its children, and drops the other nodes' references to them;
        /// referencesToRemove (if given) receives the ids of the nodes whose references were dropped.
        /// </summary>
        protected void RemoveDeviceNode(ISystemContext context, NodeState node, IList<NodeId> referencesToRemove)
        {
            lock (_nodes)
            {
                _nodes.Remove(node.NodeId);
                foreach (var other in _nodes.Values)
                {
                    if (other.RemoveReferences(node.NodeId) && referencesToRemove != null)
                        referencesToRemove.Add(other.NodeId);
                }
            }
            foreach (var child in node.GetChildren())
                RemoveDeviceNode(context, child, referencesToRemove);
        }

        protected void AddTypesToTypeTree(BaseTypeState type)
        {
            lock (_nodes)
            {
                if (!_typeTree.Contains(type))
                    _typeTree.Add(type);
            }
        }
    }
}
