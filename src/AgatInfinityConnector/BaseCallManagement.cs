/*
 * Keeps the calls of one extension in a dictionary by call ID, and raises CallCreated or
 * CallDeleted after each add or removal. Calls enter either through MakeCall or through CreateCall
 * when the call monitor reports one. They leave only through RemoveCall.
 */
using System;
using System.Collections.Generic;

namespace AgatInfinityConnector
{
    /// <summary>
    /// The calls of one extension, by ID, and the making of new ones.
    /// </summary>
    public abstract class BaseCallManagement
    {
        #region Constructor

        protected BaseCallManagement(BaseCallManagementRoutine owner_, String extension_)
        {
            Extension = extension_;
            Calls = new Dictionary<String, BaseCall>();
        }

        #endregion

        #region Interface

        /// <summary>
        /// Sender is the call.
        /// </summary>
        public event EventHandler CallCreated;
        public event EventHandler CallDeleted;

        public String Extension { get; private set; }

        public Dictionary<String, BaseCall> Calls { get; private set; }

        /// <summary>
        /// Where the call monitor reported the new call first, the call it created is returned.
        /// </summary>
        public BaseCall MakeCall(String number_, String callerName_)
        {
            BaseCall call = InternalMakeCall(Extension, number_, callerName_);
            BaseCall heldCall;
            // The monitor may report the new call before InternalMakeCall returns. In that case
            // the call already kept is returned and the new object is dropped, so callers and
            // handlers share one instance and CallCreated is not raised twice.
            if (Calls.TryGetValue(call.ID, out heldCall)) return heldCall;
            AddCall(call);
            return call;
        }

        #endregion

        #region Tuning

        protected abstract BaseCall InternalMakeCall(String extension_, String number_, String callerName_);

        protected abstract BaseCall InternalCreateCall(String callID_, String extension_, String number_ = "", String name_ = "", String dialedNumber_ = "");

        #endregion

        #region Call monitor implementation

        internal void CreateCall(String callID_, String extension_, String number_, String name_, String dialedNumber_)
        {
            AddCall(InternalCreateCall(callID_, extension_, number_, name_, dialedNumber_));
            return;
        }

        internal void RemoveCall(BaseCall call_)
        {
            Calls.Remove(call_.ID);
            // Raised after the removal, so a handler no longer finds the call in Calls.
            if (CallDeleted != null) CallDeleted(call_, EventArgs.Empty);
            return;
        }

        private void AddCall(BaseCall call_)
        {
            // Dictionary.Add throws ArgumentException on a duplicate ID, which is why MakeCall and
            // DoCallCreated check for the ID before getting here.
            Calls.Add(call_.ID, call_);
            if (CallCreated != null) CallCreated(call_, EventArgs.Empty);
            return;
        }

        #endregion
    }
}
