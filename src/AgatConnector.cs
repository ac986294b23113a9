/*
 * Owns the native connection. It keeps the integer handle the library returns from Connect, where
 * 0 means no connection, and routes the library's connect and disconnect callbacks to the base
 * DoConnected and DoDisconnected. It creates one call management routine on demand. On disconnect
 * it tells that routine the call monitor has stopped, so the monitor is started again later.
 */
using System;

using AgatInfinityConnector;
using System.Windows.Forms;

namespace AgatConnector
{
    /// <summary>
    /// AGAT UX IniFinity connector
    /// </summary>
    public class AgatConnector : BaseConnector
    {
        #region Interface

        public int Handle { get { return _handle; } }

        #endregion

        #region Constructor

        public AgatConnector(Control callbackControl_) : base(callbackControl_) { }

        #endregion

        #region Connect-disconnect implementation

        #region Tuning

        protected override void InternalConnect(String connectionString_, bool alwaysKeepConnection_)
        {
            // A nonzero handle means a connection is open, so Disconnect must reset it before
            // Connect can run again.
            if (_handle != 0) throw new AgatInfinityConnectorException("Connect was already called");

            // Stored in fields, not locals, because the library keeps the function pointers after
            // Connect returns, and the delegates must stay reachable.
            OnConnectedDelegate = new AgatConnectorCore.CoreConnectionChangedEvent(OnConnectedHandler);
            OnDisconnectedDelegate = new AgatConnectorCore.CoreConnectionChangedEvent(OnDisconnectedHandler);

            // If the library returns 0, the handle stays at 0, so IsConnected reports false and a
            // new Connect is allowed.
            _handle = AgatConnectorCore.Connect(connectionString_, alwaysKeepConnection_, OnConnectedDelegate, OnDisconnectedDelegate);

            return;
        }

        protected override void InternalDisconnect()
        {
            if (_handle == 0) return;
            AgatConnectorCore.Disconnect(_handle);
            _handle = 0;
            // Without this reset the routine's flag would stay true, and the next call management
            // would not start the monitor on a new connection.
            if (_callManagementRoutine != null) _callManagementRoutine.MonitorStopped();
            return;
        }

        protected override bool InternalIsConnected
        {
            get
            {
                // Skips the library call when the handle is 0.
                if (_handle == 0) return false;

                return AgatConnectorCore.IsConnected(_handle);
            }
        }
        
        #endregion

        #region Connection events fitting

        private void OnConnectedHandler(int connectionHandle_)
        {
            DoConnected();
            return;
        }

        private void OnDisconnectedHandler(int connectionHandle_)
        {
            DoDisconnected();
            return;
        }

        #endregion

        #region Internal elements

        private AgatConnectorCore.CoreConnectionChangedEvent OnConnectedDelegate;
        private AgatConnectorCore.CoreConnectionChangedEvent OnDisconnectedDelegate;

        private int _handle = 0;

        #endregion

        #endregion

        #region Management data implementation

        #region Tuning

        protected override BaseCallManagementRoutine InternalGetCallManagementRoutine()
        {
            // Created once and reused, so the call monitor is started at most once per connection.
            if (_callManagementRoutine == null)
            {
                _callManagementRoutine = new AgatCallManagementRoutine(this);
            }

            return _callManagementRoutine;
        }

        #endregion

        #region InternalElements

        private AgatCallManagementRoutine _callManagementRoutine = null;

        #endregion

        #endregion

        protected override string InternalGetExtensions()
        {
            String xml;

            Int32 result = AgatConnectorCore.GetExtensions(Handle, out xml);
            if (result != 0) throw new AgatInfinityConnectorException("GetExtensions error code " + result.ToString());

            return xml;
        }
    }
}
