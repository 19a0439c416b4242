// Stand-in for the OPC UA stack's node classes (Opc.Ua.NodeState, BaseInstanceState, BaseObjectState, BaseTypeState,
// BaseVariableState, PropertyState, MethodState): nodes held in memory with children, references, values and status codes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Opc.Ua
{
    public class NodeStateReference
    {
        public NodeStateReference(bool isInverse, NodeId targetId)
        {
            IsInverse = isInverse;
            TargetId = targetId;
        }

        public bool IsInverse { get; private set; }

        public NodeId TargetId { get; private set; }
    }

    public abstract class NodeState
    {
        private readonly List<BaseInstanceState> _children = new List<BaseInstanceState>();
        private readonly List<NodeStateReference> _references = new List<NodeStateReference>();

        public NodeId NodeId { get; set; }

        public string SymbolicName { get; set; }

        public QualifiedName BrowseName { get; set; }

        public LocalizedText DisplayName { get; set; }

        /// <summary>
        /// Names the node; with assignNodeIds the children get ids from the context's NodeIdFactory.
        /// </summary>
        public void Create(ISystemContext context, NodeId nodeId, QualifiedName browseName, LocalizedText displayName, bool assignNodeIds)
        {
            BrowseName = browseName;
            SymbolicName = SymbolicName ?? browseName.Name;
            DisplayName = displayName ?? new LocalizedText(browseName.Name);
            NodeId = nodeId ?? (assignNodeIds ? context.NodeIdFactory.New(context, this) : null);
            if (assignNodeIds)
                AssignNodeIds(context);
        }

        private void AssignNodeIds(ISystemContext context)
        {
            foreach (var child in GetChildren())
            {
                child.SymbolicName = child.SymbolicName ?? child.BrowseName?.Name;
                child.NodeId = context.NodeIdFactory.New(context, child);
                child.AssignNodeIds(context);
            }
        }

        public void AddChild(BaseInstanceState child)
        {
            lock (_children)
            {
                child.Parent = this;
                _children.Add(child);
            }
        }

        public void RemoveChild(BaseInstanceState child)
        {
            lock (_children)
            {
                _children.Remove(child);
            }
        }

        public IList<BaseInstanceState> GetChildren()
        {
            lock (_children)
            {
                return _children.ToList();
            }
        }

        private BaseInstanceState FindChild(QualifiedName browseName)
        {
            return GetChildren().FirstOrDefault(c => browseName.Equals(c.BrowseName));
        }

        public void AddReference(NodeId referenceTypeId, bool isInverse, NodeId targetId)
        {
            lock (_references)
            {
                // The reference type argument is ignored and only direction and target are stored,
                // unlike the stack's NodeState, which keeps the type of each reference.
                _references.Add(new NodeStateReference(isInverse, targetId));
            }
        }

        /// <summary>
        /// Drops every reference to the target; true when there was one.
        /// </summary>
        public bool RemoveReferences(NodeId targetId)
        {
            int removed;
            lock (_references)
            {
                removed = _references.RemoveAll(r => r.TargetId.Equals(targetId));
            }
            return removed > 0;
        }

        public IList<NodeStateReference> GetReferences()
        {
            lock (_references)
            {
                return _references.ToList();
            }
        }

        /// <summary>
        /// Sets the value of the child variable with that browse name; false when there is none.
        /// </summary>
        public bool SetChildValue(ISystemContext context, QualifiedName browseName, object value, bool copy)
        {
            var child = FindChild(browseName) as BaseVariableState;
            if (child == null)
                return false;
            // Context and copy are ignored and the value is stored as given, whereas the stack
            // clones the value when copy is true.
            child.Value = value;
            return true;
        }

        /// <summary>
        /// The stack reports the changes to subscribed clients here; this address space has no clients (no endpoint).
        /// </summary>
        public void ClearChangeMasks(ISystemContext context, bool includeChildren)
        {
        }

        public override string ToString()
        {
            return (BrowseName != null ? BrowseName.Name : GetType().Name) + " [" + NodeId + "]";
        }
    }

    public class BaseInstanceState : NodeState
    {
        public BaseInstanceState(NodeState parent)
        {
            Parent = parent;
        }

        public NodeState Parent { get; internal set; }

        /// <summary>
        /// Sets the status code and source timestamp of the variables in this node's subtree.
        /// </summary>
        public virtual void SetStatusCode(ISystemContext context, StatusCode statusCode, DateTime timestamp)
        {
            foreach (var child in GetChildren())
                child.SetStatusCode(context, statusCode, timestamp);
        }
    }

    public class BaseObjectState : BaseInstanceState
    {
        public BaseObjectState(NodeState parent) : base(parent)
        {
        }
    }

    public class BaseTypeState : NodeState
    {
    }

    public class MethodState : BaseInstanceState
    {
        public MethodState(NodeState parent) : base(parent)
        {
        }
    }

    public class BaseVariableState : BaseInstanceState
    {
        private object _value;

        public BaseVariableState(NodeState parent) : base(parent)
        {
        }

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
            }
        }

        public StatusCode StatusCode { get; private set; }

        public DateTime Timestamp { get; private set; }

        public override void SetStatusCode(ISystemContext context, StatusCode statusCode, DateTime timestamp)
        {
            StatusCode = statusCode;
            Timestamp = timestamp;
            base.SetStatusCode(context, statusCode, timestamp);
        }
    }

    public class PropertyState : BaseVariableState
    {
        public PropertyState(NodeState parent) : base(parent)
        {
        }
    }

    public class PropertyState<T> : PropertyState
    {
        public PropertyState(NodeState parent) : base(parent)
        {
        }

        public new T Value
        {
            get
            {
                object value = base.Value;
                if (value is T)
                    return (T)value;
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                return default(T);
            }
            set { base.Value = value; }
        }
    }
}
