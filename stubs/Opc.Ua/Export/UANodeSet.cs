// Stand-in for the OPC UA stack's Opc.Ua.Export.UANodeSet: reads the objects of a UANodeSet XML document
// (NamespaceUris, UAObject with DisplayName and References) into in-memory nodes. Other node classes are skipped.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Opc.Ua.Export
{
    public class UANodeSet
    {
        private static readonly XNamespace Ns = "http://opcfoundation.org/UA/2011/03/UANodeSet.xsd";

        private readonly XElement _root;

        private UANodeSet(XElement root)
        {
            _root = root;
        }

        public static UANodeSet Read(Stream istrm)
        {
            return new UANodeSet(XDocument.Load(istrm).Root);
        }

        /// <summary>
        /// Creates the nodes, mapping the document's namespace indexes onto the context's table (appending URIs when updateTables).
        /// </summary>
        public IList<NodeState> ToNodeStates(ISystemContext context, bool updateTables)
        {
            var indexes = new List<ushort> { 0 };
            foreach (var uri in _root.Elements(Ns + "NamespaceUris").Elements(Ns + "Uri"))
            {
                int index = updateTables ? context.NamespaceUris.GetIndexOrAppend(uri.Value) : context.NamespaceUris.GetIndex(uri.Value);
                if (index < 0)
                    throw new InvalidDataException("Unknown namespace in node set: " + uri.Value);
                indexes.Add((ushort)index);
            }

            var nodes = new List<NodeState>();
            foreach (var element in _root.Elements(Ns + "UAObject"))
            {
                string browseName = (string)element.Attribute("BrowseName");
                int colon = browseName.IndexOf(':');
                var node = new BaseObjectState(null)
                {
                    NodeId = Map(NodeId.Parse((string)element.Attribute("NodeId")), indexes),
                    BrowseName = colon < 0 ? new QualifiedName(browseName)
                        : new QualifiedName(browseName.Substring(colon + 1), indexes[int.Parse(browseName.Substring(0, colon))])
                };
                node.SymbolicName = (string)element.Attribute("SymbolicName") ?? node.BrowseName.Name;
                node.DisplayName = new LocalizedText((string)element.Element(Ns + "DisplayName") ?? node.BrowseName.Name);
                // Each reference's ReferenceType attribute is dropped and null is passed as the
                // type, whereas the OPC UA stack's node set import keeps the type of every
                // reference; a reference is made inverse only when IsForward is the literal
                // "false".
                foreach (var reference in element.Elements(Ns + "References").Elements(Ns + "Reference"))
                    node.AddReference(null, (string)reference.Attribute("IsForward") == "false", Map(NodeId.Parse(reference.Value.Trim()), indexes));
                nodes.Add(node);
            }
            return nodes;
        }

        private static NodeId Map(NodeId id, List<ushort> indexes)
        {
            ushort ns = indexes[id.NamespaceIndex];
            return id.Identifier is uint ? new NodeId((uint)id.Identifier, ns) : new NodeId((string)id.Identifier, ns);
        }
    }
}
