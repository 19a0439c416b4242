namespace ufOpcSvrCustCoreNet
{
    /// <summary>
    /// Result codes an OPC write callback returns to the core.
    /// </summary>
    public static class OpcResultCodes
    {
        /// <summary>
        /// Zero means success, as with the COM HRESULT S_OK.
        /// </summary>
        public const int S_OK = 0;
    }
}
