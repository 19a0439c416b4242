/*
 * Holds the state of one OPC A&E condition as a plain mutable record with no logic.
 * IufOPCSvrCustMgr's GetCondition, SetCondition and RemoveCondition name a condition by its source
 * and condition name.
 */
using System;

namespace ufOpcSvrCustShared
{
    // Provide an Opc A&E condition instance
    public class OpcCondition
    {
        public string source;
        public string conditionName;
        public uint category;
        public bool active;
        public bool enabled;
        public bool acked;
        public string definition;
        public uint severity;
        public string description;
        public QualityEnum quality;
        public DateTime lastAckTime;
        public DateTime lastActive;
        public DateTime lastInactive;
        public string acknowledgerId;
        public string comment;
        public object[] attrValues;
    }
}
