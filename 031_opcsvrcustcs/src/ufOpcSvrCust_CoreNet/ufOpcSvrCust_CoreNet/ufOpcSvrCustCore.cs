/*
 * Wraps a native OPC server core, reached through CoreDll, behind a managed API. Static methods
 * register, initialize, start and stop the server, and instance methods add, update, read and
 * remove items and alarm conditions. Each of these turns the native HRESULT into an exception with
 * Marshal.ThrowExceptionForHR. Client writes and condition acknowledgements travel the other way:
 * the static constructor hands the native core function pointers to two static callbacks, which
 * fan out to handlers kept in static events. Every instance adds its subscribers to those shared
 * events and to its own list, so Dispose can take back exactly what it added.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using ufOpcSvrCustShared;

namespace ufOpcSvrCustCoreNet
{
    /// <summary>
    /// Instances hold no native state. Each instance member forwards straight to a static CoreDll
    /// function, and the only per-instance data is the two handler lists.
    /// </summary>
    public class ufOpcSvrCustCore : IDisposable, IufOPCSvrCustMgr
    {
        /// <summary>
        /// Normal GC handles that keep the two callback delegates reachable while native code holds
        /// pointers to them. Nothing in this class frees them, so the pointers stay valid for the
        /// life of the process.
        /// </summary>
        private static GCHandle m_OnItemWriteDelegateHandle;
        private static GCHandle m_OnConditionAckedDelegateHandle;

        /// <summary>
        /// Delegate instances whose function pointers are given to the native core. They must
        /// outlive every native call that can come back through them.
        /// </summary>
        static private CoreDll.OpcItemWriteFunc m_OnItemWriteDelegate = null;
        static private CoreDll.OpcConditionAckedFunc m_OnConditionAckedDelegate = null;

        /// <summary>
        /// Handler lists shared across all instances, and the only lists the native callbacks read.
        /// A handler added on any instance therefore hears every write and acknowledgement the core
        /// reports.
        /// </summary>
        static private event ufOpcSvrCustShared.ItemWriteDelegate StaticOnItemWrite = null;
        static private event ufOpcSvrCustShared.ConditionAckedDelegate StaticOnConditionAcked = null;

        /// <summary>
        /// Per-instance record of the handlers this object added. Only Dispose reads it, to
        /// subtract them from the shared static lists.
        /// </summary>
        private event ufOpcSvrCustShared.ItemWriteDelegate m_OnItemWrite = null;
        private event ufOpcSvrCustShared.ConditionAckedDelegate m_OnConditionAcked = null;


        /// <summary>
        /// Runs once, before the first use of the class, so the native callbacks are wired before
        /// any other member can initialize or start the server.
        /// </summary>
        static ufOpcSvrCustCore()
        {
            // Pin the delegate to prevent GC relocation of the function
            // (the C++ core can call these functions...)
            m_OnItemWriteDelegate = new CoreDll.OpcItemWriteFunc(WriteToOpcItemCallback);
            m_OnConditionAckedDelegate = new CoreDll.OpcConditionAckedFunc(AckOpcConditionCallback);

            // Without these handles the delegates could be collected while the native side still
            // holds their function pointers, and a later client write would call into a dead
            // delegate.
            m_OnItemWriteDelegateHandle = GCHandle.Alloc(m_OnItemWriteDelegate);
            m_OnConditionAckedDelegateHandle = GCHandle.Alloc(m_OnConditionAckedDelegate);

            GC.Collect();
            // Pin the delegates in the C++ code
            IntPtr onItemWrite = Marshal.GetFunctionPointerForDelegate(m_OnItemWriteDelegate);
            CoreDll.OpcSetWriteRequest(onItemWrite);
            IntPtr onConditionAck = Marshal.GetFunctionPointerForDelegate(m_OnConditionAckedDelegate);
            CoreDll.OpcSetConditionAckedFunc(onConditionAck);

        }

        /// <summary>
        /// Called when a value has been written by a client.
        /// Notification callback from the C++ code
        /// Marked 'static' so that it doesn't get any 'this' ptr added to the arguments...
        /// </summary>
        /// <param name="opcItemId"></param>
        /// <param name="value"></param>
        /// <returns>0 if the value was accepted, else a HRESULT error</returns>
        static private Int32 WriteToOpcItemCallback(string opcItemId, object value)
        {
            try
            {
                // With no subscribers the write is accepted by returning 0.
                if (StaticOnItemWrite == null)
                {
                    return 0;
                }
                Int32 hr = 0;
                // Handlers run in subscription order. A negative result counts as a failed HRESULT
                // and is returned at once, so later handlers are skipped; otherwise the last
                // handler's result is returned. Example: results 0 then 1 return 1, while results
                // 0, -5, 0 return -5 and the third handler never runs.
                foreach (ufOpcSvrCustShared.ItemWriteDelegate workItem in StaticOnItemWrite.GetInvocationList())
                {
                    hr = workItem(opcItemId, value);
                    if (hr < 0)
                        return hr;
                }
                return hr;
            }
            catch
            {
                // An exception from any handler is reported to the native core as -1, a failing
                // HRESULT, instead of propagating across the native boundary.
                return -1;
            }
        }

        /// <summary>
        /// Notification callback from the C++ code
        /// </summary>
        /// <param name="acknowledgerId"></param>
        /// <param name="comment"></param>
        /// <param name="source"></param>
        /// <param name="condition"></param>
        /// <param name="activeTime"></param>
        /// <returns></returns>
        static private Int32 AckOpcConditionCallback(string acknowledgerId, string comment, string source, String condition, DateTime activeTime)
        {
            try
            {
                // No subscribers: the acknowledgement is simply confirmed with 0.
                if (StaticOnConditionAcked == null)
                {
                    return 0;
                }
                // activeTime is received but not passed on. Each handler gets only the
                // acknowledger, comment, source and condition.
                foreach (ufOpcSvrCustShared.ConditionAckedDelegate workItem in StaticOnConditionAcked.GetInvocationList())
                {
                    // Each handler is isolated, so one throwing subscriber does not stop the
                    // remaining ones from being notified.
                    try
                    {
                        workItem(acknowledgerId, comment, source, condition);
                    }
                    catch
                    { /* ignore this error */  }
                }
            }
            catch
            {
            }
            // The acknowledgement result is 0 on every path, whatever the handlers did or threw.
            return 0;
        }

        /// <summary>
        /// Unsubscribes this instance's handlers from the shared static events so native callbacks
        /// stop reaching them. The native callback registration stays in place for other instances.
        /// </summary>
        public void Dispose()
        {
            // Remove all eventhandlers
            if (m_OnItemWrite != null)
            {
                // Each delegate in this instance's list is removed once from the static list. A
                // handler added twice here appears twice in the list and is therefore removed
                // twice.
                foreach (ufOpcSvrCustShared.ItemWriteDelegate workItem in m_OnItemWrite.GetInvocationList())
                {
                    StaticOnItemWrite -= workItem;
                }
            }
            if (m_OnConditionAcked != null)
            {
                foreach (ufOpcSvrCustShared.ConditionAckedDelegate workItem in m_OnConditionAcked.GetInvocationList())
                {
                    StaticOnConditionAcked -= workItem;
                }
            }
        }

        /// <summary>
        /// Needs to be run in the main (UI) thread
        /// </summary>
        /// <param name="clsidHDAServer"></param>
        /// <param name="descHDAServer"></param>
        /// <param name="progIdHDAServer"></param>
        /// <param name="verProgIdHDAServer"></param>
        /// <param name="clsidDAServer"></param>
        /// <param name="descDAServer"></param>
        /// <param name="progIdDAServer"></param>
        /// <param name="verProgIdDAServer"></param>
        /// <param name="clsidAEServer"></param>
        /// <param name="descAEServer"></param>
        /// <param name="progIdAEServer"></param>
        /// <param name="verProgIdAEServer"></param>
        /// <param name="serviceName"></param>
        /// <param name="startEmpty"></param>
        /// <param name="xmlDaPort"></param>
        /// <param name="uaPort"></param>
        /// <param name="traceLevel"></param>
        /// <param name="dbLastValuesKeep"></param>
        /// <param name="dbLastMinutesKeep"></param>
        /// <param name="dbSlashPercent"></param>
        /// <param name="uaServerName"></param>
        /// <param name="connectionString"></param>
        public static void InitServer(Guid clsidHDAServer, String descHDAServer, String progIdHDAServer, String verProgIdHDAServer,
                        Guid clsidDAServer, String descDAServer, String progIdDAServer, String verProgIdDAServer,
                        Guid clsidAEServer, String descAEServer, String progIdAEServer, String verProgIdAEServer,
                        String serviceName, bool startEmpty, int xmlDaPort, int uaPort, 
                        int traceLevel, int dbLastValuesKeep, int dbLastMinutesKeep, int dbSlashPercent, String uaServerName,
                        String connectionString)
        {
            Int32 er;
            // The native argument order differs from this method's: connectionString goes right
            // after serviceName, and a fixed false is passed after startEmpty.
            er = CoreDll.InitServer(clsidHDAServer, descHDAServer, progIdHDAServer, verProgIdHDAServer,
                                        clsidDAServer, descDAServer, progIdDAServer, verProgIdDAServer,
                                        clsidAEServer, descAEServer, progIdAEServer, verProgIdAEServer,
                                        serviceName, connectionString, startEmpty, false, xmlDaPort, uaPort,
                                       traceLevel, dbLastValuesKeep, dbLastMinutesKeep, dbSlashPercent, uaServerName);
            // ThrowExceptionForHR throws only for negative (failure) HRESULTs. Zero and positive
            // success codes return silently, and every wrapper below relies on this.
            Marshal.ThrowExceptionForHR(er);
        }

        /// <summary>
        /// Executes the OPC component registration
        /// </summary>
        public static void RegisterServer()
        {
            // We must find the path to the .exe file (not the location of this assembly)
            String exePath = null;
            // Walks the call stack from this method outward. It takes the first frame whose method
            // belongs to an assembly whose file ends in .exe, compared ignoring case, so frames
            // from .dll assemblies are skipped until the executable's own frame is found.
            System.Diagnostics.StackTrace stackFrame = new System.Diagnostics.StackTrace();
            foreach (System.Diagnostics.StackFrame frame in stackFrame.GetFrames())
            {
                string ext = System.IO.Path.GetExtension(frame.GetMethod().ReflectedType.Assembly.Location);
                if (string.Compare(ext, ".exe", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    exePath = frame.GetMethod().ReflectedType.Assembly.Location;
                    break;
                }
            }
            // If no .exe assembly is on the stack, for example when only .dll code is calling, a
            // plain Exception is thrown before anything is registered.
            if(exePath==null)
                throw new Exception("Failed to determine the .exe");
            Int32 er;

            er = CoreDll.RegisterServer(exePath);
            Marshal.ThrowExceptionForHR(er);
        }
        /// <summary>
        /// Removes the registry entries for the COM components
        /// </summary>
        public static void UnregisterServer()
        {
            Int32 er;
            er = CoreDll.UnregisterServer();
            Marshal.ThrowExceptionForHR(er);
        }

        /// <summary>
        /// Starts the server, if InitServer has been called before
        /// </summary>
        public static void StartServer()
        {
            Int32 er;
            er = CoreDll.StartServer();
            Marshal.ThrowExceptionForHR(er);
        }

        /// <summary>
        /// Stops the server, if it has been started
        /// </summary>
        public static void StopServer()
        {
            Int32 er;
            er = CoreDll.StopServer();
            Marshal.ThrowExceptionForHR(er);
        }

        /// <summary>
        /// Called when a value has been written by a client
        /// </summary>
        public event ufOpcSvrCustShared.ItemWriteDelegate OnItemWrite
        {
            add {
                // Each handler goes into both the shared list the native callback reads and this
                // instance's list that Dispose consults. Remove mirrors this on both lists.
                StaticOnItemWrite += value;
                m_OnItemWrite += value;
            }
            remove { 
                StaticOnItemWrite -= value;
                m_OnItemWrite -= value;
            }
        }

        /// <summary>
        /// Called when an alarm has been acknowledged by a client
        /// </summary>
        public event ufOpcSvrCustShared.ConditionAckedDelegate OnConditionAcked
        {
            add
            {
                // Same double bookkeeping as OnItemWrite, so Dispose can detach these handlers
                // from the shared acknowledgement list.
                StaticOnConditionAcked += value;
                m_OnConditionAcked += value;
            }
            remove
            {
                StaticOnConditionAcked -= value;
                m_OnConditionAcked -= value;
            }
        }


        public void AddItem(String itemId, System.Runtime.InteropServices.VarEnum canonicalType, object value, ufOpcSvrCustShared.QualityEnum quality, bool readable, bool writeable, int scanRateMs, bool archive)
        {
            // The enum arguments are narrowed to 16-bit codes and scanRateMs to an unsigned value.
            // In the default unchecked context a negative rate such as -1 wraps to 4294967295.
            Int32 er = (Int32)CoreDll.OpcAddItem(itemId, (UInt16)canonicalType, value, (ushort)quality, readable, writeable, (UInt32)scanRateMs, archive);
            Marshal.ThrowExceptionForHR(er);
        }

        public IEnumerable<ufOpcSvrCustShared.OpcCondition> GetAllConditions()
        {
            string[] source;
            string[] condition;
            UInt32[] category;
            bool[] active;
            bool[] enabled;
            bool[] acked;
            string[] definition;
            UInt32[] severity;
            string[] description;
            UInt16[] quality;
            DateTime[] lastAckTime;
            DateTime[] lastActive;
            DateTime[] lastInactive;
            string[] acknowledgerId;
            string[] comment;
            // The native core returns one array per field. Element i of each array together
            // describes condition i.
            Int32 er = CoreDll.OpcGetAllConditions(out 
                source, out condition, out category, out active, out enabled, out acked, out definition, out severity, out description, out quality,
                out lastAckTime, out lastActive, out lastInactive, out acknowledgerId, out comment);
            Marshal.ThrowExceptionForHR(er);

            List<ufOpcSvrCustShared.OpcCondition> result = new List<ufOpcSvrCustShared.OpcCondition>();
            // The count comes from source, so every other array must be at least that long, or
            // GetValue throws IndexOutOfRangeException. Convert.ToString turns a null element into
            // an empty string.
            for (int i = 0; i < source.Length; i++)
            {
                result.Add(new ufOpcSvrCustShared.OpcCondition()
                {
                    source = Convert.ToString(source.GetValue(i)),
                    conditionName = Convert.ToString(condition.GetValue(i)),
                    category = Convert.ToUInt32(category.GetValue(i)),
                    active = Convert.ToBoolean(active.GetValue(i)),
                    enabled = Convert.ToBoolean(enabled.GetValue(i)),
                    acked = Convert.ToBoolean(acked.GetValue(i)),
                    definition = Convert.ToString(definition.GetValue(i)),
                    severity = Convert.ToUInt32(severity.GetValue(i)),
                    description = Convert.ToString(description.GetValue(i)),
                    quality = (ufOpcSvrCustShared.QualityEnum)Convert.ToUInt16(quality.GetValue(i)),
                    lastAckTime = Convert.ToDateTime(lastAckTime.GetValue(i)),
                    lastActive = Convert.ToDateTime(lastActive.GetValue(i)),
                    lastInactive = Convert.ToDateTime(lastInactive.GetValue(i)),
                    acknowledgerId = Convert.ToString(acknowledgerId.GetValue(i)),
                    comment = Convert.ToString(comment.GetValue(i))
                });
            }

            return result;
        }

        /// <summary>
        /// Get a list of all the OPCItem.itemIDs
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetAllItems()
        {
            object itemIds;
            // All item IDs arrive packed in a single object.
            Int32 er = CoreDll.OpcGetAllItems(out itemIds);
            List<string> result = new List<string>();
            Marshal.ThrowExceptionForHR(er);
            // A string[] also passes this cast through array covariance. Null or any other shape
            // yields an empty list rather than an error.
            object[] itemIdArray = itemIds as object[];
            if (itemIdArray != null)
            {
                foreach (object itemId in itemIdArray)
                {
                    result.Add(Convert.ToString(itemId));
                }
            }
            return result;
        }

        public ufOpcSvrCustShared.OpcCondition GetCondition(String source, String conditionName)
        {
            // The key fields are filled from the arguments; every other field is written directly
            // by the native call through out parameters.
            ufOpcSvrCustShared.OpcCondition result = new ufOpcSvrCustShared.OpcCondition() { source = source, conditionName = conditionName };
            ushort quality;
            Int32 er = CoreDll.OpcGetCondition(source, conditionName, out result.category, out result.active, out result.enabled, out result.acked,
                                    out result.definition, out result.severity, out result.description, out quality, out result.lastAckTime,
                                    out result.lastActive, out result.lastInactive, out result.acknowledgerId, out result.comment, out result.attrValues);
            // Quality comes back as a raw 16-bit code and is cast to the enum before the HRESULT
            // check. A failure still throws, so a partly filled result never reaches the caller.
            result.quality = (ufOpcSvrCustShared.QualityEnum)quality;
            Marshal.ThrowExceptionForHR(er);
            return result;
        }

        public ufOpcSvrCustShared.OpcItem GetItem(String itemId)
        {
            UInt16 quality;
            ufOpcSvrCustShared.OpcItem result = new ufOpcSvrCustShared.OpcItem() { itemId = itemId };
            // Value and timestamp are written straight into the result. Quality goes through a
            // local because the native side returns a plain 16-bit code rather than the enum.
            Int32 er = CoreDll.OpcReadValue(itemId, out result.value, out quality, out result.time);
            result.quality = (ufOpcSvrCustShared.QualityEnum)quality;
            Marshal.ThrowExceptionForHR(er);
            return result;
        }


        public void RemoveAllConditions()
        {
            Int32 er = CoreDll.OpcRemoveAllConditions();
            Marshal.ThrowExceptionForHR(er);
        }

        public void RemoveAllItems()
        {
            Int32 er = CoreDll.OpcRemoveAllItems();
            Marshal.ThrowExceptionForHR(er);
        }

        public bool RemoveCondition(String source, String conditionName)
        {
            Int32 er = CoreDll.OpcRemoveCondition(source, conditionName);
            Marshal.ThrowExceptionForHR(er);
            // Failures have already thrown, so false here means the core returned a non-negative
            // success code other than S_OK.
            return er == (Int32)CoreDll.OpcResultCodes.S_OK;
        }

        public bool RemoveItem(String itemId)
        {
            Int32 er = CoreDll.OpcRemoveItem(itemId);
            Marshal.ThrowExceptionForHR(er);
            // Same rule as RemoveCondition: true only for S_OK, false for any other success code,
            // an exception for a failure.
            return er == (Int32)CoreDll.OpcResultCodes.S_OK;
        }

        public void SendEvent(String source, DateTime time, String message, Int32 severity, Int32 category)
        {
            // severity and category are reinterpreted as unsigned, so a negative value becomes a
            // large one, for example -1 becomes 4294967295. The last argument is a fixed 0.
            Int32 er = CoreDll.OpcSendEvent(source, time, message, (UInt32)severity, (UInt32)category, (UInt32)0);
            Marshal.ThrowExceptionForHR(er);
        }

        public bool SetCondition(ufOpcSvrCustShared.OpcCondition condition, bool ackRequired)
        {
            // Sends every field of the condition, plus ackRequired, to the native core in one
            // call. The bool result follows the same S_OK rule as RemoveCondition.
            Int32 er = CoreDll.OpcSetCondition(condition.source, condition.conditionName, condition.category, condition.active, condition.enabled,
                        condition.acked, condition.definition, condition.severity, condition.description, (ushort)condition.quality, condition.lastAckTime,
                        condition.lastActive, condition.lastInactive, condition.acknowledgerId, condition.comment, ackRequired, condition.attrValues);
            Marshal.ThrowExceptionForHR(er);
            return er == (Int32)CoreDll.OpcResultCodes.S_OK;
        }

        public void SetCondition(String source, String conditionName, Boolean active, bool ackRequired)
        {
            // Passes only source, name, active and ackRequired to the core; no other condition
            // fields are sent with this overload.
            Int32 er = CoreDll.OpcSetConditionActive(source, conditionName, active, ackRequired);
            Marshal.ThrowExceptionForHR(er);
        }

        /// <summary>
        /// Same as the three-argument overload with good quality. Neither of these two passes a
        /// timestamp, unlike the overload that calls OpcSetValueTime.
        /// </summary>
        public void UpdateItem(String itemId, object value)
        {
            // 0xc0 = OPC_QUALITY_GOOD
            Int32 er = (Int32)CoreDll.OpcSetValue(itemId, value, (UInt16)QualityEnum.OPC_QUALITY_GOOD);
            Marshal.ThrowExceptionForHR(er);
        }

        public void UpdateItem(String itemId, object value, ufOpcSvrCustShared.QualityEnum quality)
        {
            Int32 er = CoreDll.OpcSetValue(itemId, value, (UInt16)quality);
            Marshal.ThrowExceptionForHR(er);
        }

        /// <summary>
        /// Update the OPCitem in the OPC cache including the OPCITEMSTATE time stamp
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="value"></param>
        /// <param name="quality"></param>
        /// <param name="time"></param>
        public void UpdateItem(String itemId, object value, ufOpcSvrCustShared.QualityEnum quality, DateTime time)
        {
            // The only item update that passes the caller's time, through OpcSetValueTime instead
            // of OpcSetValue.
            Int32 er = CoreDll.OpcSetValueTime(itemId, value, (UInt16)quality, time);
            Marshal.ThrowExceptionForHR(er);
        }

        public IEnumerable<ufOpcSvrCustShared.OpcConditionAttributeDef> GetConditionAttributes(uint category)
        {
            uint[] ids;
            string[] descriptions;
            int[] canonicalTypes;
            // Returns three parallel arrays meant to be read together. The count is taken from
            // ids, and canonical types arrive as ints that are cast back to VarEnum.
            Int32 er = CoreDll.OpcGetConditionAttrs(category, out ids, out descriptions, out canonicalTypes);
            Marshal.ThrowExceptionForHR(er);
            List<ufOpcSvrCustShared.OpcConditionAttributeDef> result = new List<ufOpcSvrCustShared.OpcConditionAttributeDef>();
            for (int index = 0; index < ids.Length; index++)
            {
                result.Add(
                    new OpcConditionAttributeDef() 
                    { 
                          id = ids[index],
                          description = descriptions[index],
                          varType = (VarEnum)canonicalTypes[index]
                    });
            }
            return result;
        }

        public void SetConditionAttributes(uint category, IEnumerable<ufOpcSvrCustShared.OpcConditionAttributeDef> attributes)
        {
            // Flattens the definitions into three parallel arrays in enumeration order, so index i
            // in each refers to the same attribute. An empty sequence sends three empty arrays,
            // while a null one throws NullReferenceException in the foreach.
            List<uint> ids = new List<uint>(); ;
            List<string> descriptions = new List<string>(); ;
            List<int> canonicalTypes = new List<int>(); ;
            foreach (var attribute in attributes)
            {
                ids.Add(attribute.id);
                descriptions.Add(attribute.description);
                canonicalTypes.Add((int)attribute.varType);
            }
            Int32 er = CoreDll.OpcSetConditionAttrs(category, ids.ToArray(), descriptions.ToArray(), canonicalTypes.ToArray());
            Marshal.ThrowExceptionForHR(er);
        }

        /// <summary>
        /// Returns the number of connected clients per interface
        /// </summary>
        public ufOpcSvrCustShared.OpcClientsState GetConnectedClients()
        {
            // Check if any clients are attached...
            ufOpcSvrCustShared.OpcClientsState result = new ufOpcSvrCustShared.OpcClientsState();
            // The four counts are written straight into the result's fields, one per interface:
            // COM DA, COM AE, COM HDA and UA.
            Int32 er = CoreDll.GetConnectedClients(out result.comDaClients, out result.comAeClients, out result.comHdaClients, out result.uaClients);
            Marshal.ThrowExceptionForHR(er);
            return result;
        }


    }
}
