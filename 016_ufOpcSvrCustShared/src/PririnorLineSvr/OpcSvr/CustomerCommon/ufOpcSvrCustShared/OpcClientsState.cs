namespace ufOpcSvrCustShared
{
    // =================================================================
    // Represents the count of current clients connected to the OPC Server.
    // =================================================================
    public class OpcClientsState
    {
        public uint comDaClients;
        public uint comAeClients;
        public uint comHdaClients;
        public uint uaClients;

        /// <summary>
        /// Zeroing matches the uint defaults, so a new instance means no clients of any kind are
        /// connected.
        /// </summary>
        public OpcClientsState()
        {
            comDaClients = 0;
            comAeClients = 0;
            comHdaClients = 0;
            uaClients = 0;
        }
    }
}
