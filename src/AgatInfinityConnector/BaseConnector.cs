using System;
using System.Windows.Forms;

namespace AgatInfinityConnector
{
    /// <summary>
    /// Forwards the public operations to the derived connector and raises its events on the
    /// thread of the callback control.
    /// </summary>
    public abstract class BaseConnector : IAgatInfinityConnector
    {
        #region Constructor

        protected BaseConnector(Control callbackControl_)
        {
            _callbackControl = callbackControl_;
        }

        #endregion

        #region Interface

        public event EventHandler Connected;
        public event EventHandler Disconnected;

        public void Connect(String connectionString_, bool alwaysKeepConnection_)
        {
            InternalConnect(connectionString_, alwaysKeepConnection_);
            return;
        }

        public void Disconnect()
        {
            InternalDisconnect();
            return;
        }

        public bool IsConnected { get { return InternalIsConnected; } }

        public String GetExtensions()
        {
            return InternalGetExtensions();
        }

        public BaseCallManagementRoutine GetCallManagementRoutine()
        {
            return InternalGetCallManagementRoutine();
        }

        #endregion

        #region Tuning

        protected abstract void InternalConnect(String connectionString_, bool alwaysKeepConnection_);
        protected abstract void InternalDisconnect();
        protected abstract bool InternalIsConnected { get; }
        protected abstract String InternalGetExtensions();
        protected abstract BaseCallManagementRoutine InternalGetCallManagementRoutine();

        #endregion

        #region Events raising

        protected void DoConnected()
        {
            RunOnControlThread(() => { if (Connected != null) Connected(this, EventArgs.Empty); });
            return;
        }

        protected void DoDisconnected()
        {
            RunOnControlThread(() => { if (Disconnected != null) Disconnected(this, EventArgs.Empty); });
            return;
        }

        /// <summary>
        /// The native library may call back on a thread of its own; the action then goes through
        /// the control's message loop, else it runs at once.
        /// </summary>
        internal void RunOnControlThread(Action action_)
        {
            if (_callbackControl.InvokeRequired) _callbackControl.BeginInvoke(action_);
            else action_();
            return;
        }

        #endregion

        #region Internal elements

        private readonly Control _callbackControl;

        #endregion
    }
}
