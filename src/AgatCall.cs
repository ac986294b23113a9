/*
 * Wraps one call on the native telephony library. Each control operation passes the connector's
 * current handle and this call's ID to the matching AgatConnectorCore import. Any nonzero result
 * becomes an AgatInfinityConnectorException carrying the code. The handle is found by walking
 * Owner from the call to its call management, then its routine, then the connector, and it is read
 * again on every operation.
 */
using System;
using AgatInfinityConnector;

namespace AgatConnector
{
    public class AgatCall : BaseCall
    {
        #region Constructor

        public AgatCall(AgatCallManagement owner_, String id_, String extension_, String number_, String name_, String dialedNumber_) : 
            base (owner_, id_, extension_, number_, name_, dialedNumber_)
        {
            // The base constructor gets the same owner; this typed copy lets ConnectionHandle
            // reach the connector without casts.
            Owner = owner_;
        }

        #endregion

        #region Tunning

        public AgatCallManagement Owner { get; private set; }

        #endregion

        #region Implementation

        protected override void InternalDrop()
        {
            // Zero means success for every import used here. Any other value, for example 5,
            // becomes the message "DropCall error code 5", and nothing else in this object
            // changes.
            Int32 result= AgatConnectorCore.DropCall(ConnectionHandle, ID);
            if (result != 0) throw new AgatInfinityConnectorException("DropCall error code " + result.ToString());
            return;
        }

        protected override void InternalAnswer()
        {
            Int32 result = AgatConnectorCore.AnswerCall(ConnectionHandle, ID);
            if (result != 0) throw new AgatInfinityConnectorException("AnswerCall error code " + result.ToString());
            return;
        }

        protected override void InternalHold()
        {
            Int32 result = AgatConnectorCore.HoldCall(ConnectionHandle, ID);
            if (result != 0) throw new AgatInfinityConnectorException("HoldCall error code " + result.ToString());
            return;
        }

        protected override void InternalUnHold()
        {
            Int32 result = AgatConnectorCore.UnHoldCall(ConnectionHandle, ID);
            if (result != 0) throw new AgatInfinityConnectorException("UnHoldCall error code " + result.ToString());
            return;
        }

        /// <summary>
        /// Number and caller name go to the library as given, with no checks on this side.
        /// </summary>
        protected override void InternalQuickTransfer(String number_, String callerName_)
        {
            Int32 result = AgatConnectorCore.QuickTransferCall(ConnectionHandle, ID, number_, callerName_);
            if (result != 0) throw new AgatInfinityConnectorException("QuickTransferCall error code " + result.ToString());
            return;
        }

        protected override void InternalQuickConference(String number_, String callerName_)
        {
            Int32 result = AgatConnectorCore.QuickConferenceCall(ConnectionHandle, ID, number_, callerName_);
            if (result != 0) throw new AgatInfinityConnectorException("QuickConferenceCall error code " + result.ToString());
            return;
        }

        /// <summary>
        /// Start and finish are separate library calls, and this layer keeps no record of a
        /// transfer in progress, so the order of InternalStartTransfer and InternalFinishTransfer
        /// rests with the caller and the library.
        /// </summary>
        protected override void InternalStartTransfer(String number_, String callerName_)
        {
            Int32 result = AgatConnectorCore.StartTransferCall(ConnectionHandle, ID, number_, callerName_);
            if (result != 0) throw new AgatInfinityConnectorException("StartTransferCall error code " + result.ToString());
            return;
        }

        protected override void InternalFinishTransfer()
        {
            Int32 result = AgatConnectorCore.FinishTransferCall(ConnectionHandle, ID);
            if (result != 0) throw new AgatInfinityConnectorException("FinishTransferCall error code " + result.ToString());
            return;
        }

        protected override void InternalStartConference(String number_, String callerName_)
        {
            Int32 result = AgatConnectorCore.StartConferenceCall(ConnectionHandle, ID, number_, callerName_);
            if (result != 0) throw new AgatInfinityConnectorException("StartConferenceCall error code " + result.ToString());
            return;
        }

        protected override void InternalFinishConference()
        {
            Int32 result = AgatConnectorCore.FinishConferenceCall(ConnectionHandle, ID);
            if (result != 0) throw new AgatInfinityConnectorException("FinishConferenceCall error code " + result.ToString());
            return;
        }

        /// <summary>
        /// Walks three owners on every read, so once InternalDisconnect resets the connector's
        /// handle, call operations pass 0 to the library; nothing here blocks them.
        /// </summary>
        private int ConnectionHandle
        {
            get
            {
                return Owner.Owner.Owner.Handle;
            }
        }

        #endregion
    }
}
