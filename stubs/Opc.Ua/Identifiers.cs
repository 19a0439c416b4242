// Stand-in for the OPC UA stack's identifier types (Opc.Ua.NodeId, ExpandedNodeId, QualifiedName, LocalizedText,
// NamespaceTable, StatusCode, StatusCodes, ReferenceTypes, Utils): only the members the Peldenor OPC UA code uses.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Opc.Ua
{
    /// <summary>
    /// A node identifier: a namespace index and a numeric or string identifier.
    /// </summary>
    public class NodeId : IEquatable<NodeId>
    {
        public NodeId(uint value, ushort namespaceIndex)
        {
            Identifier = value;
            NamespaceIndex = namespaceIndex;
        }

        public NodeId(string value, ushort namespaceIndex)
        {
            Identifier = value;
            NamespaceIndex = namespaceIndex;
        }

        public object Identifier { get; private set; }

        public ushort NamespaceIndex { get; private set; }

        /// <summary>
        /// Parses "ns=1;i=36", "i=85" or "ns=2;s=Name".
        /// </summary>
        public static NodeId Parse(string text)
        {
            ushort ns = 0;
            if (text.StartsWith("ns=", StringComparison.Ordinal))
            {
                int end = text.IndexOf(';');
                ns = ushort.Parse(text.Substring(3, end - 3));
                text = text.Substring(end + 1);
            }
            if (text.StartsWith("i=", StringComparison.Ordinal))
                return new NodeId(uint.Parse(text.Substring(2)), ns);
            if (text.StartsWith("s=", StringComparison.Ordinal))
                return new NodeId(text.Substring(2), ns);
            // Only numeric ("i=") and string ("s=") identifiers parse in this stub, so Guid ("g=")
            // and opaque ("b=") identifiers throw FormatException here, while the stack's
            // NodeId.Parse accepts them.
            throw new FormatException("Unsupported NodeId: " + text);
        }

        public bool Equals(NodeId other)
        {
            return other != null && NamespaceIndex == other.NamespaceIndex && Identifier.Equals(other.Identifier);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NodeId);
        }

        public override int GetHashCode()
        {
            return NamespaceIndex ^ Identifier.GetHashCode();
        }

        public override string ToString()
        {
            return (NamespaceIndex != 0 ? "ns=" + NamespaceIndex + ";" : "") + (Identifier is uint ? "i=" : "s=") + Identifier;
        }
    }

    /// <summary>
    /// A numeric node identifier qualified by its namespace URI instead of an index.
    /// </summary>
    public class ExpandedNodeId
    {
        /// <summary>
        /// This stub holds only a numeric identifier and a namespace URI, whereas the stack's
        /// ExpandedNodeId can also carry string, Guid and opaque identifiers.
        /// </summary>
        public ExpandedNodeId(uint value, string namespaceUri)
        {
            Identifier = value;
            NamespaceUri = namespaceUri;
        }

        public uint Identifier { get; private set; }

        public string NamespaceUri { get; private set; }

        /// <summary>
        /// Resolves the namespace URI in the table; null when the table does not know it.
        /// </summary>
        public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable)
        {
            int index = namespaceTable.GetIndex(nodeId.NamespaceUri);
            return index < 0 ? null : new NodeId(nodeId.Identifier, (ushort)index);
        }
    }

    public class QualifiedName : IEquatable<QualifiedName>
    {
        public QualifiedName(string name) : this(name, 0)
        {
        }

        public QualifiedName(string name, ushort namespaceIndex)
        {
            Name = name;
            NamespaceIndex = namespaceIndex;
        }

        public string Name { get; private set; }

        public ushort NamespaceIndex { get; private set; }

        public bool Equals(QualifiedName other)
        {
            return other != null && NamespaceIndex == other.NamespaceIndex && Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as QualifiedName);
        }

        public override int GetHashCode()
        {
            return NamespaceIndex ^ (Name ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return NamespaceIndex != 0 ? NamespaceIndex + ":" + Name : Name;
        }
    }

    public class LocalizedText
    {
        /// <summary>
        /// Only the text is kept here; the stack's LocalizedText also carries a locale.
        /// </summary>
        public LocalizedText(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// The server's namespace URIs; index 0 is the OPC UA namespace.
    /// </summary>
    public class NamespaceTable
    {
        private readonly List<string> _uris = new List<string> { "http://opcfoundation.org/UA/" };

        public int GetIndex(string uri)
        {
            lock (_uris)
            {
                return _uris.IndexOf(uri);
            }
        }

        public ushort GetIndexOrAppend(string uri)
        {
            lock (_uris)
            {
                int index = _uris.IndexOf(uri);
                if (index < 0)
                {
                    _uris.Add(uri);
                    index = _uris.Count - 1;
                }
                return (ushort)index;
            }
        }
    }

    public struct StatusCode
    {
        public StatusCode(uint code)
        {
            Code = code;
        }

        public uint Code { get; private set; }

        public override string ToString()
        {
            return "0x" + Code.ToString("X8");
        }
    }

    public static class StatusCodes
    {
        public const uint Good = 0x00000000;
        public const uint UncertainDataSubNormal = 0x40A40000;
    }

    public static class ReferenceTypes
    {
        public static readonly NodeId Organizes = new NodeId(35u, 0);
    }

    public static class Utils
    {
        public static uint IncrementIdentifier(ref long identifier)
        {
            return (uint)Interlocked.Increment(ref identifier);
        }
    }

    /// <summary>
    /// The server's configuration; the in-process address space reads nothing from it.
    /// </summary>
    public class ApplicationConfiguration
    {
    }
}
