using Opc.Ua;
using Opc.Ua.Server;

namespace Peldenor.Infrastructure.Core.PeldenorOPC
{
    /// <summary>
    /// The gateway's OPC UA server: its namespace table and the PeldenorOPCNodeManager holding the devices' address space.
    /// The address space lives in process; no OPC UA endpoint is opened.
    /// </summary>
    public class PeldenorUaServer : IServerInternal
    {
        public PeldenorUaServer(ApplicationConfiguration configuration)
        {
            NamespaceUris = new NamespaceTable();
            NodeManager = new PeldenorOPCNodeManager(this, configuration);
            NodeManager.CreateAddressSpace();
        }

        public NamespaceTable NamespaceUris { get; private set; }

        public PeldenorOPCNodeManager NodeManager { get; private set; }
    }
}
