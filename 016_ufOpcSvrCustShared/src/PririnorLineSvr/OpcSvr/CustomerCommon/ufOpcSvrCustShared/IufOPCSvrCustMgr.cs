using System;
using System.Collections.Generic;
using System.Linq;

namespace ufOpcSvrCustShared
{
    // ==================================
    // For the server developer's use.
    // Manage opc data aspects via this interface. 
    // ==================================
    public delegate void ConditionAckedDelegate( string source, string conditionName, string acknowledgerId, string comment );
    /// <summary>
    /// The int result goes back to whoever raises OnItemWrite. With several handlers attached, the
    /// raiser receives only the last handler's return value.
    /// </summary>
    public delegate int ItemWriteDelegate(string itemId, object value);

    /// <summary>
    /// Items are keyed by itemId alone, while conditions are keyed by the pair of source and
    /// conditionName.
    /// </summary>
    public interface IufOPCSvrCustMgr
    {
        // ==================================
        // Customer OPC DA item management
        // ==================================
        // Make an item addressable and available for readby the server. Define static item
        // attributes, and optionally provide initial value. All values are also written to archive
        // unless archive is false.
        void AddItem(string itemId, System.Runtime.InteropServices.VarEnum canonicalType, object value,
            QualityEnum quality, bool readable, bool writeable, int scanRateMs, bool archive);
        // Return a list of all items currently managed by the custom OPC server manager.
        IEnumerable<string> GetAllItems();
        // Update a previously registered opc item with a new value
        void UpdateItem( string itemId, object value );
        // Specify the value and quality of a previously registered item
        void UpdateItem(string itemId, object value, QualityEnum quality);
        // Specify the value, quality, and time of an previously registered item. This allows
        // a series of updates thtat were buffered in the managed server to be timestamped for their
        // actual sample times, but put in the active server's data buffers at some later time.
        void UpdateItem(string itemId, object value, QualityEnum quality, DateTime time);
        // Provide a clean way to clear only the items that the managed server cares about, and not the
        // others provided by the active server.
        void RemoveAllItems();
        // Remove a specific item. Returns false if it wasn't present.
        bool RemoveItem(string itemId);
        // Provide a single item, complete with value and general status. Will return null if
        // the item isn't currently present.
        OpcItem GetItem(string itemId);
        // Proxy OPC client write requests through to the managed server. Determine whether
        // the request was filled appropriately.
        event ItemWriteDelegate OnItemWrite;

        // ==================================
        // Customer OPC A&E condition management
        // ==================================
        // Return the condition registered for the given source and condition name.
        OpcCondition GetCondition(string source, string conditionName);
        // Enumerate all the conditions currently registered in this custom OPC A&E server manager.
        IEnumerable<OpcCondition> GetAllConditions();
        // Inform clients that set and optionally acknowledge a condition  already being watched. Return true if
        // the condition is currently registered, else false.
        bool SetCondition(OpcCondition condition, bool ackRequired);
        /// <summary>
        /// Unlike the OpcCondition overload, this one returns nothing, so a caller cannot tell
        /// whether the source and condition name were registered.
        /// </summary>
        void SetCondition(string source, string conditionName, bool active, bool ackRequired);
        // Fires when an OPC client sends an ack request
        event ConditionAckedDelegate OnConditionAcked;
        // Remove the watcher, returning true if the watcher withdrawn,
        // false if it wasn't being watched
        bool RemoveCondition(string source, string conditionName);
        // Remove all conditions and related information from the server
        void RemoveAllConditions();
        // Send an alarm or event report
        void SendEvent(string source, DateTime time, string message,
            int severity, int category);
        // Return the attribute definitions for a given category
        IEnumerable<OpcConditionAttributeDef> GetConditionAttributes(uint category);
        /// <summary>
        /// Counterpart of GetConditionAttributes, keyed by the same category number that
        /// OpcCondition.category carries.
        /// </summary>
        void SetConditionAttributes(uint category, IEnumerable<OpcConditionAttributeDef> attributes);

        /// <summary>
        /// The result reports separate counts for COM DA, COM A&amp;E, COM HDA and UA clients.
        /// </summary>
        OpcClientsState GetConnectedClients();
    }
}
