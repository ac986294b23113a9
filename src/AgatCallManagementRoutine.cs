/*
 * Links the native call monitor to the base call management logic. The first request for a call
 * management after each connect registers seven callbacks with the library. Each callback then
 * forwards the call ID and its data to the matching base Do method. The connector resets the
 * started flag on disconnect, so the monitor is registered again on the next connection. Both the
 * monitor and the call managements use the single connector handle reached through Owner.
 */
using System;

using AgatInfinityConnector;

namespace AgatConnector
{
    public class AgatCallManagementRoutine : BaseCallManagementRoutine
    {
        #region Constructor

        public AgatCallManagementRoutine(AgatConnector owner_) : base(owner_)
        {
            Owner = owner_;
        }

        #endregion

        #region BaseImplementation

        protected override BaseCallManagement InternalGetCallManagement(String extension_, String password_)
        {
            // The monitor start runs before the call management is built, so a failed start throws
            // and no call management is returned.
            CheckMonitorStarted();
            return new AgatCallManagement(this, extension_);
        }

        #endregion

        #region Tunning

        /// <summary>
        /// Owner supplies the connection handle for CallsMonitorStart and is also passed to the
        /// base constructor.
        /// </summary>
        public AgatConnector Owner { get; private set; }

        #endregion

        #region implementation

        /// <summary>
        /// Registers all seven call callbacks with the native library on the first call after each
        /// connect. If the start fails, the flag stays false, so a later call tries again.
        /// </summary>
        private void CheckMonitorStarted()
        {
            if (!_monitorStarted)
            {
                // Fresh delegates are made for every start and stored in fields. The marshaller's
                // function pointers stay valid only while these delegate objects are alive, so
                // keeping them referenced from this long-lived routine stops the garbage collector
                // from freeing them while the library can still call back.
                OnCallCreatedDelegate = new AgatConnectorCore.CallCreatedEvent(OnCallCreatedHandler);
                OnCallStateChangedDelegate = new AgatConnectorCore.CallStateChangedEvent(OnCallStateChangedHandler);
                OnCallNumberChangedDelegate = new AgatConnectorCore.CallNumberChangedEvent(OnCallNumberChangedHandler);
                OnCallNameChangedDelegate = new AgatConnectorCore.CallNameChangedEvent(OnCallNameChangedHandler);
                OnCallDialedNumberChangedDelegate = new AgatConnectorCore.CallDialedNumberChangedEvent(OnCallDialedNumberChangedHandler);
                OnCallCommandsStateChangedDelegate = new AgatConnectorCore.CallCommandsStateChangedEvent(OnCallCommandsStateChangedHandler);
                OnCallDeletedDelegate = new AgatConnectorCore.CallDeletedEvent(OnCallDeletedHandler);

                Int32 result = AgatConnectorCore.CallsMonitorStart(Owner.Handle, OnCallCreatedDelegate, OnCallStateChangedDelegate, OnCallNumberChangedDelegate, OnCallNameChangedDelegate,
                    OnCallDialedNumberChangedDelegate, OnCallCommandsStateChangedDelegate, OnCallDeletedDelegate);
                if (result != 0) throw new AgatInfinityConnectorException("CallsMonitorStart error code " + result.ToString());

                _monitorStarted = true;
            }
        }

        /// <summary>
        /// The monitor ends with its connection; the next call management starts it on the new one.
        /// </summary>
        internal void MonitorStopped()
        {
            _monitorStarted = false;
            return;
        }

        #endregion

        #region Callback delegates

        /// <summary>
        /// After CheckMonitorStarted returns, these fields are the only managed references to the
        /// callback delegates.
        /// </summary>
        private AgatConnectorCore.CallCreatedEvent OnCallCreatedDelegate;
        private AgatConnectorCore.CallStateChangedEvent OnCallStateChangedDelegate;
        private AgatConnectorCore.CallNumberChangedEvent OnCallNumberChangedDelegate;
        private AgatConnectorCore.CallNameChangedEvent OnCallNameChangedDelegate;
        private AgatConnectorCore.CallDialedNumberChangedEvent OnCallDialedNumberChangedDelegate;
        private AgatConnectorCore.CallCommandsStateChangedEvent OnCallCommandsStateChangedDelegate;
        private AgatConnectorCore.CallDeletedEvent OnCallDeletedDelegate;

        #endregion

        #region internalElements

        /// <summary>
        /// False until CallsMonitorStart succeeds on the current connection; MonitorStopped, which
        /// the connector calls on disconnect, sets it back.
        /// </summary>
        private bool _monitorStarted = false;

        #endregion

        #region Call monitor implementation

        /// <summary>
        /// Each handler below forwards to its base Do method, passing the arguments that follow the
        /// connection handle in the same order.
        /// </summary>
        private void OnCallCreatedHandler(Int32 connectionHandle_, String callID_, String extension_, String number_, String name_, String dialedNumber_)
        {
            DoCallCreated(callID_, extension_, number_, name_, dialedNumber_);
            return;
        }

        private void OnCallStateChangedHandler(Int32 connectionHandle_, String callID_, CallState state_)
        {
            DoCallStateChanged(callID_, state_);
            return;
        }

        private void OnCallNumberChangedHandler(Int32 connectionHandle_, String callID_, String number_)
        {
            DoCallNumberChanged(callID_, number_);
            return;
        }

        private void OnCallNameChangedHandler(Int32 connectionHandle_, String callID_, String name_)
        {
            DoCallNameChanged(callID_, name_);
            return;
        }

        private void OnCallDialedNumberChangedHandler(Int32 connectionHandle_, String callID_, String dialedNumber_)
        {
            DoCallDialedNumberChanged(callID_, dialedNumber_);
            return;
        }

        /// <summary>
        /// The mask arrives as an unsigned 32-bit value and is passed on without decoding.
        /// </summary>
        private void OnCallCommandsStateChangedHandler(Int32 connectionHandle_, String callID_, UInt32 commandsStateMask_)
        {
            DoCallCommandsStateChanged(callID_, commandsStateMask_);
            return;
        }

        private void OnCallDeletedHandler(Int32 connectionHandle_, String callID_)
        {
            DoCallDeleted(callID_);
            return;
        }

        #endregion
    }
}
