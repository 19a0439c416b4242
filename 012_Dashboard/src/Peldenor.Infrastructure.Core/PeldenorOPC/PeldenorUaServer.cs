/*
 * Per-operation state that pairs a node with an index and, for calls, the method invoked.
 */
using Opc.Ua;
using Opc.Ua.Server;

namespace Peldenor.Infrastructure.Core.PeldenorOPC
{
    internal struct CallOperationState
    {
        public NodeState Source;
        public MethodState Method;
        public int Index;
    }

    internal struct ReadWriteOperationState
    {
        public NodeState Source;
        public int Index;
    }
}
