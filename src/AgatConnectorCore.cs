/*
 * Declares the platform invoke surface of the native library: connection setup and teardown, a
 * call monitor start that registers callbacks, and one import per call operation. Every import
 * uses the StdCall convention and passes the connection handle as a 32-bit integer and strings as
 * UTF-16 pointers. Most imports return a 32-bit status, which callers treat as success only when
 * it is 0. The delegate types describe the callbacks the library invokes, and each caller keeps
 * its delegate instances in fields while the library may call them.
 */
using System;
using System.Runtime.InteropServices;
using AgatInfinityConnector;

namespace AgatConnector
{
    static class AgatConnectorCore
    {
        #region Const tunning values 

        /// <summary>
        /// Every import binds to this library name. The library is loaded through the normal native
        /// library search when the first import is called, and a missing file surfaces then as
        /// DllNotFoundException.
        /// </summary>
        private const String CoreLibraryName = "uxrarus.dll";

        #endregion

        #region Callbacks delegates

        /// <summary>
        /// These callback delegate types carry no UnmanagedFunctionPointer attribute, so their
        /// function pointers use the platform default convention, which is StdCall on Windows and
        /// matches the imports.
        /// </summary>
        internal delegate void CoreConnectionChangedEvent([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_);
        internal delegate void CallCreatedEvent([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_,
            [MarshalAs(UnmanagedType.LPWStr)] String callID_,
            [MarshalAs(UnmanagedType.LPWStr)] String extension_,
            [MarshalAs(UnmanagedType.LPWStr)] String number_,
            [MarshalAs(UnmanagedType.LPWStr)] String name_,
            [MarshalAs(UnmanagedType.LPWStr)] String dialedNumber_);
        /// <summary>
        /// The state arrives as a 32-bit unsigned value and is read straight into the CallState
        /// enum, so a value with no named member still comes through as that number.
        /// </summary>
        internal delegate void CallStateChangedEvent([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_,
            [MarshalAs(UnmanagedType.LPWStr)] String callID_,
            [MarshalAs(UnmanagedType.U4)] CallState state_);
        internal delegate void CallNumberChangedEvent([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_,
            [MarshalAs(UnmanagedType.LPWStr)] String callID_,
            [MarshalAs(UnmanagedType.LPWStr)] String number_);
        internal delegate void CallNameChangedEvent([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_,
            [MarshalAs(UnmanagedType.LPWStr)] String callID_,
            [MarshalAs(UnmanagedType.LPWStr)] String name_);
        internal delegate void CallDialedNumberChangedEvent([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_,
            [MarshalAs(UnmanagedType.LPWStr)] String callID_,
            [MarshalAs(UnmanagedType.LPWStr)] String dialedNumber_);
        internal delegate void CallCommandsStateChangedEvent([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_,
            [MarshalAs(UnmanagedType.LPWStr)] String callID_,
            [MarshalAs(UnmanagedType.U4)] UInt32 commandsStateMask_);
        internal delegate void CallDeletedEvent([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_,
            [MarshalAs(UnmanagedType.LPWStr)] String callID_);

        #endregion

        #region Connection methods

        /// <param name="connectionString_"> 
        ///		Connection string.
        /// </param>
        /// <param name="alwaysKeepConnection_">
        ///		true - clent will be always trying to connect to service, false - not.
        /// </param>
        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 Connect([MarshalAs(UnmanagedType.LPWStr)] String connectionString_,
            [MarshalAs(UnmanagedType.I1)] bool alwaysKeepConnection_,
            [MarshalAs(UnmanagedType.FunctionPtr)] CoreConnectionChangedEvent OnConnected,
            [MarshalAs(UnmanagedType.FunctionPtr)] CoreConnectionChangedEvent OnDisconnected
            );

        /// <summary>
        /// Disconnect returns nothing, so its outcome is not checked; the connector clears its
        /// handle right after the call.
        /// </summary>
        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        internal static extern void Disconnect([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_);

        /// <summary>
        /// The native result is a one-byte boolean, hence I1 instead of the default four-byte BOOL
        /// marshalling.
        /// </summary>
        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool IsConnected([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_);

        #endregion

        #region Call management routine

        /// <summary>
        /// Registers the seven callbacks for one connection, and each delegate becomes a native
        /// function pointer. The last one needs no attribute, because delegate parameters are
        /// marshalled as function pointers by default. Callers treat a nonzero result as failure.
        /// </summary>
        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 CallsMonitorStart([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_,
        [MarshalAs(UnmanagedType.FunctionPtr)] CallCreatedEvent OnCallCreated_,
        [MarshalAs(UnmanagedType.FunctionPtr)] CallStateChangedEvent OnCallStateChanged_,
        [MarshalAs(UnmanagedType.FunctionPtr)] CallNumberChangedEvent OnCallNumberChanged_,
        [MarshalAs(UnmanagedType.FunctionPtr)] CallNameChangedEvent OnCallNameChanged_,
        [MarshalAs(UnmanagedType.FunctionPtr)] CallDialedNumberChangedEvent OnCallDialedNumberChanged_,
        [MarshalAs(UnmanagedType.FunctionPtr)] CallCommandsStateChangedEvent OnCallCommandsStateChanged_,
        CallDeletedEvent OnCallDeleted_);

        #endregion

        #region Calls implementation

        /// <summary>
        /// The text comes back as a BSTR out parameter. The marshaller copies it into a managed
        /// string and frees the native BSTR, so the library must allocate it as a BSTR.
        /// </summary>
        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 GetExtensions([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_,
            [MarshalAs(UnmanagedType.BStr)] out String extensions_);

        /// <summary>
        /// Returns the status as the result and the new call's ID through a BSTR out parameter,
        /// which is copied and freed as in GetExtensions; on a nonzero status the caller throws
        /// before using the ID.
        /// </summary>
        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 MakeCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String extension_,
            [MarshalAs(UnmanagedType.LPWStr)] String number_, [MarshalAs(UnmanagedType.LPWStr)] String callerName_, [MarshalAs(UnmanagedType.BStr)] out String callID_);

        /// <summary>
        /// The per-call imports from here on take the connection handle and a call ID string the
        /// library gave out, and return a status code.
        /// </summary>
        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 AnswerCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String callID_);

        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 DropCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String callID_);

        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 HoldCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String callID_);

        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 UnHoldCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String callID_);

        /// <summary>
        /// The quick and start variants also take a target number and a caller name as UTF-16
        /// strings.
        /// </summary>
        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 QuickTransferCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String callID_,
            [MarshalAs(UnmanagedType.LPWStr)] String number_, [MarshalAs(UnmanagedType.LPWStr)] String callerName_);

        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 QuickConferenceCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String callID_,
            [MarshalAs(UnmanagedType.LPWStr)] String number_, [MarshalAs(UnmanagedType.LPWStr)] String callerName_);

        /// <summary>
        /// A transfer or conference is split into a start call that carries the target and a finish
        /// call that carries only the call ID.
        /// </summary>
        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 StartTransferCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String callID_,
            [MarshalAs(UnmanagedType.LPWStr)] String number_, [MarshalAs(UnmanagedType.LPWStr)] String callerName_);

        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 FinishTransferCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String callID_);

        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 StartConferenceCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String callID_,
            [MarshalAs(UnmanagedType.LPWStr)] String number_, [MarshalAs(UnmanagedType.LPWStr)] String callerName_);

        [DllImport(CoreLibraryName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 FinishConferenceCall([MarshalAs(UnmanagedType.I4)] Int32 connectionHandle_, [MarshalAs(UnmanagedType.LPWStr)] String callID_);

        #endregion
    }
}
