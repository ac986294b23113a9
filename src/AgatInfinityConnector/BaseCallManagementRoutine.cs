/*
 * Hands out call managements through the derived class and keeps each one it hands out, so the
 * call monitor's reports can reach them. The protected Do methods are what a derived class calls
 * on a report. Each one runs through the connector's RunOnControlThread and finds the kept
 * managements concerned, by extension or by call ID. It then calls their internal Create, Change
 * or Remove method, which raises the public events.
 */
using System;
using System.Collections.Generic;

namespace AgatInfinityConnector
{
    /// <summary>
    /// Hands out call managements and passes the call monitor's events to those it keeps.
    /// </summary>
    public abstract class BaseCallManagementRoutine
    {
        #region Constructor

        protected BaseCallManagementRoutine(BaseConnector owner_)
        {
            _connector = owner_;
        }

        #endregion

        #region Interface

        public BaseCallManagement GetCallManagement(String extension_, String password_)
        {
            // Each call adds an entry, even for an extension already handed out, and every such
            // entry then receives the same reports.
            BaseCallManagement callManagement = InternalGetCallManagement(extension_, password_);
            _callManagements.Add(callManagement);
            return callManagement;
        }

        #endregion

        #region Tuning

        protected abstract BaseCallManagement InternalGetCallManagement(String extension_, String password_);

        #endregion

        #region Call monitor events

        protected void DoCallCreated(String callID_, String extension_, String number_, String name_, String dialedNumber_)
        {
            _connector.RunOnControlThread(() =>
            {
                // ToArray takes a copy, so a handler that opens another extension and adds to the
                // list does not break the loop.
                foreach (BaseCallManagement callManagement in _callManagements.ToArray())
                {
                    // Only managements of the call's extension that do not hold the ID yet get the
                    // call. A repeated report of the same ID, or one that MakeCall has already
                    // added, is skipped.
                    if (callManagement.Extension == extension_ && !callManagement.Calls.ContainsKey(callID_))
                        callManagement.CreateCall(callID_, extension_, number_, name_, dialedNumber_);
                }
            });
            return;
        }

        protected void DoCallStateChanged(String callID_, CallState state_)
        {
            ForEachCall(callID_, (callManagement, call) => call.ChangeState(state_));
            return;
        }

        protected void DoCallNumberChanged(String callID_, String number_)
        {
            ForEachCall(callID_, (callManagement, call) => call.ChangeNumber(number_));
            return;
        }

        protected void DoCallNameChanged(String callID_, String name_)
        {
            ForEachCall(callID_, (callManagement, call) => call.ChangeName(name_));
            return;
        }

        protected void DoCallDialedNumberChanged(String callID_, String dialedNumber_)
        {
            ForEachCall(callID_, (callManagement, call) => call.ChangeDialedNumber(dialedNumber_));
            return;
        }

        /// <summary>
        /// The mask is kept as it comes; its bits are not interpreted.
        /// </summary>
        protected void DoCallCommandsStateChanged(String callID_, UInt32 commandsStateMask_)
        {
            ForEachCall(callID_, (callManagement, call) => call.ChangeCommandsState(commandsStateMask_));
            return;
        }

        protected void DoCallDeleted(String callID_)
        {
            // RemoveCall takes the call out of Calls. The loop runs over the copied managements,
            // not over Calls, so the removal does not disturb it.
            ForEachCall(callID_, (callManagement, call) => callManagement.RemoveCall(call));
            return;
        }

        /// <summary>
        /// Runs the action, on the control's thread, for the call with that ID in each kept call
        /// management that holds it. An ID that none holds is ignored.
        /// </summary>
        private void ForEachCall(String callID_, Action<BaseCallManagement, BaseCall> action_)
        {
            // When the control needs an invoke, the action is queued with BeginInvoke and this
            // method returns before it runs. The report is then applied later, on the control's
            // thread.
            _connector.RunOnControlThread(() =>
            {
                foreach (BaseCallManagement callManagement in _callManagements.ToArray())
                {
                    BaseCall call;
                    if (callManagement.Calls.TryGetValue(callID_, out call)) action_(callManagement, call);
                }
            });
            return;
        }

        #endregion

        #region Internal elements

        private readonly BaseConnector _connector;
        /// <summary>
        /// Grows with every GetCallManagement call; nothing here removes an entry.
        /// </summary>
        private readonly List<BaseCallManagement> _callManagements = new List<BaseCallManagement>();

        #endregion
    }
}
