namespace ufOpcSvrCustShared
{
    // Provide information about a single condition category attribute, ID code, type,
    // description.
    public class OpcConditionAttributeDef
    {
        /// <summary>
        /// Definitions are grouped per category through Get/SetConditionAttributes.
        /// </summary>
        public uint id;
        public string description;
        // canonicalType per OPC
        public System.Runtime.InteropServices.VarEnum varType;
    }
}
