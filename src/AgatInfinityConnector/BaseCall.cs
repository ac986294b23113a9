/*
 * Holds the last reported ID, extension, numbers, name, state and commands mask of one call, and
 * offers the call operations. Each public operation only forwards to an abstract Internal method
 * that a derived class supplies. The operations never change the properties themselves. The
 * properties change only through the internal Change methods, which BaseCallManagementRoutine
 * calls when the call monitor reports a change. Each Change method stores the new value first and
 * then raises the matching event with the call as sender.
 */
using System;

namespace AgatInfinityConnector
{
    /// <summary>
    /// One call of an extension: what the call monitor last reported of it, and the operations on it.
    /// </summary>
    public abstract class BaseCall
    {
        #region Constructor

        protected BaseCall(BaseCallManagement owner_, String id_, String extension_, String number_, String name_, String dialedNumber_)
        {
            ID = id_;
            Extension = extension_;
            Number = number_;
            Name = name_;
            DialedNumber = dialedNumber_;
            // Every call starts as Unknown whatever the monitor later reports, so a CallCreated
            // handler sees Unknown. CommandsState starts at 0 until the first report.
            State = CallState.Unknown;
        }

        #endregion

        #region Interface

        /// <summary>
        /// Sender is the call.
        /// </summary>
        public event EventHandler StateChanged;
        public event EventHandler NumberChanged;
        public event EventHandler NameChanged;
        public event EventHandler DialedNumberChanged;
        public event EventHandler CommandsStateChanged;

        public String ID { get; private set; }
        public String Extension { get; private set; }
        public String Number { get; private set; }
        public String Name { get; private set; }
        public String DialedNumber { get; private set; }
        public CallState State { get; private set; }
        public UInt32 CommandsState { get; private set; }

        /// <summary>
        /// Drop does not take the call out of its management's Calls; only RemoveCall does that,
        /// when the monitor reports the deletion.
        /// </summary>
        public void Drop()
        {
            InternalDrop();
            return;
        }

        public void Answer()
        {
            InternalAnswer();
            return;
        }

        public void Hold()
        {
            InternalHold();
            return;
        }

        public void UnHold()
        {
            InternalUnHold();
            return;
        }

        /// <summary>
        /// Both arguments go unchanged to the derived class.
        /// </summary>
        public void QuickTransfer(String number_, String callerName_)
        {
            InternalQuickTransfer(number_, callerName_);
            return;
        }

        public void QuickConference(String number_, String callerName_)
        {
            InternalQuickConference(number_, callerName_);
            return;
        }

        /// <summary>
        /// The Start methods begin a two-step transfer or conference, and the matching Finish
        /// method, called on the same call, completes it.
        /// </summary>
        public void StartTransfer(String number_, String callerName_)
        {
            InternalStartTransfer(number_, callerName_);
            return;
        }

        public void FinishTransfer()
        {
            InternalFinishTransfer();
            return;
        }

        public void StartConference(String number_, String callerName_)
        {
            InternalStartConference(number_, callerName_);
            return;
        }

        public void FinishConference()
        {
            InternalFinishConference();
            return;
        }

        #endregion

        #region Tuning

        /// <summary>
        /// Each is reached only through the public method of the same name without the Internal
        /// prefix, with its arguments unchanged.
        /// </summary>
        protected abstract void InternalDrop();
        protected abstract void InternalAnswer();
        protected abstract void InternalHold();
        protected abstract void InternalUnHold();
        protected abstract void InternalQuickTransfer(String number_, String callerName_);
        protected abstract void InternalQuickConference(String number_, String callerName_);
        protected abstract void InternalStartTransfer(String number_, String callerName_);
        protected abstract void InternalFinishTransfer();
        protected abstract void InternalStartConference(String number_, String callerName_);
        protected abstract void InternalFinishConference();

        #endregion

        #region Call monitor implementation

        /// <summary>
        /// The routine calls this on the control's thread. The property is set before raising, so
        /// handlers read the new value from the sender.
        /// </summary>
        internal void ChangeState(CallState state_)
        {
            State = state_;
            Raise(StateChanged);
            return;
        }

        internal void ChangeNumber(String number_)
        {
            Number = number_;
            Raise(NumberChanged);
            return;
        }

        internal void ChangeName(String name_)
        {
            Name = name_;
            Raise(NameChanged);
            return;
        }

        internal void ChangeDialedNumber(String dialedNumber_)
        {
            DialedNumber = dialedNumber_;
            Raise(DialedNumberChanged);
            return;
        }

        /// <summary>
        /// The mask is stored and passed on as it comes, with no check of its bits.
        /// </summary>
        internal void ChangeCommandsState(UInt32 commandsState_)
        {
            CommandsState = commandsState_;
            Raise(CommandsStateChanged);
            return;
        }

        private void Raise(EventHandler handler_)
        {
            // The caller passes the event's current delegate, which is null when no handler is
            // attached. Handlers run in turn on the calling thread.
            if (handler_ != null) handler_(this, EventArgs.Empty);
            return;
        }

        #endregion
    }
}
