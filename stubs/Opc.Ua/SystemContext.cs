// Stand-in for the OPC UA stack's Opc.Ua.ISystemContext, SystemContext, INodeIdFactory and NodeStateCollection.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Opc.Ua.Export;

namespace Opc.Ua
{
    public interface INodeIdFactory
    {
        NodeId New(ISystemContext context, NodeState node);
    }

    public interface ISystemContext
    {
        INodeIdFactory NodeIdFactory { get; }

        NamespaceTable NamespaceUris { get; }
    }

    public class SystemContext : ISystemContext
    {
        public INodeIdFactory NodeIdFactory { get; set; }

        public NamespaceTable NamespaceUris { get; set; }
    }

    public class NodeStateCollection : List<NodeState>
    {
        /// <summary>
        /// Loads the predefined nodes embedded under resourcePath in the assembly (the caller's when null).
        /// The stand-in reads a UANodeSet XML document there (see UANodeSet), not the stack's binary encoding.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadFromBinaryResource(ISystemContext context, string resourcePath, Assembly assembly, bool updateTables)
        {
            assembly = assembly ?? Assembly.GetCallingAssembly();
            using (var stream = assembly.GetManifestResourceStream(resourcePath))
            {
                if (stream == null)
                    throw new InvalidOperationException("Could not load nodes from resource: " + resourcePath);
                AddRange(UANodeSet.Read(stream).ToNodeStates(context, updateTables));
            }
        }
    }
}
