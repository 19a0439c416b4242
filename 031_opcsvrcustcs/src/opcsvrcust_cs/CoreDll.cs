/*
 * Declares the managed bindings to the native ufOPCSvrCustCore.dll, every one using the C calling
 * convention and returning an int status that callers compare against OpcResultCodes.S_OK. The
 * calls cover server setup and lifecycle, saving and loading the address space, item values and
 * item lists, events, and alarm conditions with their per-category attributes. Strings are sent as
 * null-terminated UTF-16, arguments typed object travel as COM VARIANTs, and bulk results come
 * back as SAFEARRAYs. Native code calls back into managed code through two delegate types, whose
 * function pointers are handed over with OpcSetWriteRequest and OpcSetConditionAckedFunc.
 */
using System;
using System.Runtime.InteropServices;

namespace ufOpcSvrCustCoreNet
{
    /// <summary>
    /// Holds no state: every member is a static extern binding or a nested type. The DLL is loaded
    /// on the first call to any binding, so a missing or unloadable library surfaces there as
    /// DllNotFoundException rather than at startup.
    /// </summary>
    class CoreDll
    {
        /// <summary>
        /// Arguments bind by position only, so order and types must stay identical to the native
        /// export; two swapped string parameters would still compile and run but pass the wrong
        /// text. The Guid, description, ProgID and version-dependent ProgID group repeats for the
        /// HDA, DA and AE servers. Each Guid goes by value as a 16-byte struct, and each bool as a
        /// 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int InitServer(
                    Guid clsidHDAServer, 
                    [MarshalAs(UnmanagedType.LPWStr)] string descHDAServer,
                    [MarshalAs(UnmanagedType.LPWStr)] string progIdHDAServer,
                    [MarshalAs(UnmanagedType.LPWStr)] string verProgIdHDAServer,
                    Guid clsidDAServer, 
                    [MarshalAs(UnmanagedType.LPWStr)] string descDAServer,
                    [MarshalAs(UnmanagedType.LPWStr)] string progIdDAServer,
                    [MarshalAs(UnmanagedType.LPWStr)] string verProgIdDAServer,
                    Guid clsidAEServer,
                    [MarshalAs(UnmanagedType.LPWStr)] string descAEServer,
                    [MarshalAs(UnmanagedType.LPWStr)] string progIdAEServer,
                    [MarshalAs(UnmanagedType.LPWStr)] string verProgIdAEServer,
                    [MarshalAs(UnmanagedType.LPWStr)] string serviceName,
                    [MarshalAs(UnmanagedType.LPWStr)] string customADOConnection,
                    bool startEmpty, 
                    bool mapItemsToFiles,
                    int xmlDaPort,
                    int uaPort,
                    int traceLevel, 
                    int dbLastValuesKeep, 
                    int dbLastMinutesKeep,
                    int dbSlashPercent,
                    [MarshalAs(UnmanagedType.LPWStr)] string uaServerName);

        /// <summary>
        /// The marshaler passes a temporary null-terminated UTF-16 copy of serverPath, valid only
        /// for the duration of the call.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int RegisterServer([MarshalAs(UnmanagedType.LPWStr)] string serverPath);

        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int UnregisterServer();

        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int StartServer();

        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int StopServer();

        /// <summary>
        /// This call and LoadAddrSpace take no arguments, so whatever they save or load is held
        /// inside the native library.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SaveAddrSpace();

        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int LoadAddrSpace();

        /// <summary>
        /// vValue becomes a VARIANT typed by the object's runtime type, for example a boxed double
        /// becomes VT_R8 and a string becomes VT_BSTR. time crosses as an OLE Automation DATE, so
        /// its range and precision are those of DateTime.ToOADate.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcSetValueTime(
                    [MarshalAs(UnmanagedType.LPWStr)] string bstrItemID,
                    [MarshalAs(UnmanagedType.Struct)] Object vValue,
                    UInt16 wQuality,
                    DateTime time);

        /// <summary>
        /// Marshals value and quality the same way as OpcSetValueTime, but takes no timestamp
        /// argument.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcSetValue(
                    [MarshalAs(UnmanagedType.LPWStr)] string bstrItemID,
                    [MarshalAs(UnmanagedType.Struct)] Object vValue,
                    UInt16 wQuality);

        /// <summary>
        /// Expects a pointer from Marshal.GetFunctionPointerForDelegate on an OpcItemWriteFunc. The
        /// pointer does not keep the delegate alive, so the delegate instance must stay referenced
        /// for as long as native code may call it, or the garbage collector can reclaim it.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcSetWriteRequest(IntPtr writeFunc);

        /// <summary>
        /// dTime is sent as an OLE DATE. The three UInt32 values pass as plain 4-byte unsigned
        /// integers.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcSendEvent(
                    [MarshalAs(UnmanagedType.LPWStr)] string bstrSource,
                    DateTime dTime,
                    [MarshalAs(UnmanagedType.LPWStr)] string bstrMessage,
                    UInt32 ulSeverity,
                    UInt32 ulCategory,
                    UInt32 ulEventType);

        /// <summary>
        /// pvValue is converted from the returned VARIANT into a boxed managed object, so callers
        /// must check its runtime type before casting. pdTime comes back from an OLE DATE.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcReadValue(
                    [MarshalAs(UnmanagedType.LPWStr)] string szItemID,
                    [MarshalAs(UnmanagedType.Struct)] out object pvValue,
                    out UInt16 pwQuality,
                    out DateTime pdTime);

        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcRemoveAllItems();

        /// <summary>
        /// vtCanonicalType is a 16-bit value, the same width as the VarEnum codes. The three bool
        /// flags go as 4-byte BOOLs and dwScanRate as an unsigned 32-bit integer.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcAddItem(
                    [MarshalAs(UnmanagedType.LPWStr)] string szItemID,
                    UInt16 vtCanonicalType,
                    [MarshalAs(UnmanagedType.Struct)] Object vVal,
                    UInt16 wQuality,
                    bool bReadable,
                    bool bWriteable,
                    UInt32 dwScanRate,
                    bool bArchive);

        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcRemoveItem([MarshalAs(UnmanagedType.LPWStr)] string szItemID);

        /// <summary>
        /// An out object without MarshalAs defaults to VARIANT, so the item list arrives boxed. A
        /// SAFEARRAY inside it turns into a managed array that the caller must cast.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcGetAllItems(out object opcItemIds);

        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcRemoveAllConditions();

        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcRemoveCondition(
                                    [MarshalAs(UnmanagedType.LPWStr)] string source,
                                    [MarshalAs(UnmanagedType.LPWStr)] string condition);

        /// <summary>
        /// attrValues is built into a SAFEARRAY of VARIANT, with each element typed by its runtime
        /// type. The bools here use the default 4-byte BOOL, while OpcGetCondition reads its bools
        /// as VARIANT_BOOL. Each declaration must keep matching its own native signature when
        /// either one changes.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcSetCondition(
                                    [MarshalAs(UnmanagedType.LPWStr)] string source,
                                    [MarshalAs(UnmanagedType.LPWStr)] string condition,
                                    UInt32 category,
                                    bool active,
                                    bool enabled,
                                    bool acked,
                                    [MarshalAs(UnmanagedType.LPWStr)] string definition,
                                    UInt32 severity,
                                    [MarshalAs(UnmanagedType.LPWStr)] string description,
                                    UInt16 quality,
                                    DateTime lastAckTime,
                                    DateTime lastActive,
                                    DateTime lastInactive,
                                    [MarshalAs(UnmanagedType.LPWStr)] string acknowledgerId,
                                    [MarshalAs(UnmanagedType.LPWStr)] string comment,
                                    bool ackRequired,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] object[] attrValues);

        /// <summary>
        /// Each BStr out string is copied into a managed string, and the marshaler then frees the
        /// native BSTR. VariantBool reads a 2-byte value in which any nonzero value maps to true.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcGetCondition(
                                    [MarshalAs(UnmanagedType.LPWStr)] string source,
                                    [MarshalAs(UnmanagedType.LPWStr)] string condition,
                                    out UInt32 category,
                                    [MarshalAs(UnmanagedType.VariantBool)] out bool active,
                                    [MarshalAs(UnmanagedType.VariantBool)] out bool enabled,
                                    [MarshalAs(UnmanagedType.VariantBool)] out bool acked,
                                    [MarshalAs(UnmanagedType.BStr)] out string definition,
                                    out UInt32 severity,
                                    [MarshalAs(UnmanagedType.BStr)] out string description,
                                    out UInt16 quality,
                                    out DateTime lastAckTime,
                                    out DateTime lastActive,
                                    out DateTime lastInactive,
                                    [MarshalAs(UnmanagedType.BStr)] out string acknowledgerId,
                                    [MarshalAs(UnmanagedType.BStr)] out string comment,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] out object[] attrValues);

        /// <summary>
        /// Every field comes back as its own SAFEARRAY. The element VARTYPE the native side
        /// produces must equal the declared SafeArraySubType, otherwise the marshaler throws
        /// SafeArrayTypeMismatchException. Attribute values are not part of this result; read them
        /// per condition with OpcGetCondition.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcGetAllConditions(
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] source,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] condition,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI4)] out UInt32[] category,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BOOL)] out bool[] active,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BOOL)] out bool[] enabled,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BOOL)] out bool[] acked,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] definition,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI4)] out UInt32[] severity,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] description,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI2)] out UInt16[] quality,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_DATE)] out DateTime[] lastAckTime,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_DATE)] out DateTime[] lastActive,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_DATE)] out DateTime[] lastInactive,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] acknowledgerId,
                                    [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] comment);

        /// <summary>
        /// The same lifetime rule as OpcSetWriteRequest applies: the OpcConditionAckedFunc behind
        /// this pointer must stay referenced while native code can call it.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcSetConditionAckedFunc(IntPtr conditionAckedFunc);

        /// <summary>
        /// Both Boolean arguments go as 4-byte BOOLs.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcSetConditionActive(
                                     [MarshalAs(UnmanagedType.LPWStr)] String source,
                                     [MarshalAs(UnmanagedType.LPWStr)] String condition,
                                     Boolean active,
                                     Boolean ackRequired);

        /// <summary>
        /// The three managed arrays are converted into SAFEARRAYs of VT_UI4, VT_BSTR and VT_I4 in
        /// that order. All three apply to the single category passed as the first argument.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcSetConditionAttrs(
                                     UInt32 category,
                                     [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI4)] UInt32[] attrIds,
                                     [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] String[] attrDescs,
                                     [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] Int32[] attrTypes);

        /// <summary>
        /// Mirrors OpcSetConditionAttrs for one category, returning the same three array types as
        /// out SAFEARRAYs.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpcGetConditionAttrs(
                                     UInt32 category,
                                     [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI4)] out UInt32[] attrIds,
                                     [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out String[] attrDescs,
                                     [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] out Int32[] attrTypes);
        
        /// <summary>
        /// Returns four separate counts, one for each of the COM DA, COM AE, COM HDA and UA client
        /// kinds.
        /// </summary>
        [DllImport("ufOPCSvrCustCore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetConnectedClients(out UInt32 comDaClients, out UInt32 comAeClients, out UInt32 comHdaClients,  out UInt32 uaClients);

        /// <summary>
        /// S_OK is 0, the only status code named here. Callers compare each binding's int result
        /// against it.
        /// </summary>
        internal static class OpcResultCodes { internal const int S_OK = 0; }

        /// <summary>
        /// Native code calls this with the item ID and the written value converted from a VARIANT
        /// into an object. The int returned goes back to the native caller. The Cdecl attribute
        /// must match the convention the native side uses to call through the pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int OpcItemWriteFunc([MarshalAs(UnmanagedType.LPWStr)] String opcItemId, [MarshalAs(UnmanagedType.Struct)] Object value);

        /// <summary>
        /// activeTime arrives as an OLE DATE and is converted to DateTime. The four strings are
        /// read from null-terminated UTF-16 pointers owned by the native caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int OpcConditionAckedFunc(
                        [MarshalAs(UnmanagedType.LPWStr)] String acknowledgerId,
                        [MarshalAs(UnmanagedType.LPWStr)] String comment,
                        [MarshalAs(UnmanagedType.LPWStr)] String source,
                        [MarshalAs(UnmanagedType.LPWStr)] String condition,
                        DateTime activeTime);
   }
}
