/*
 * Makes outgoing calls for one extension through the native library and builds AgatCall objects,
 * whose Owner links back here so they can reach the connector handle.
 */
using System;
using AgatInfinityConnector;

namespace AgatConnector
{
    public class AgatCallManagement : BaseCallManagement
    {
        #region Constructor

        public AgatCallManagement(AgatCallManagementRoutine owner_, String extension_) : base(owner_, extension_)
        {
            Owner = owner_;
        }

        #endregion

        #region Tunning

        public AgatCallManagementRoutine Owner { get; private set; }

        #endregion

        #region Implememntation

        protected override BaseCall InternalMakeCall(string extension_, string number_, string callerName_)
        {
            String callID;
            // The library returns the new call's ID through an out string. The caller name is sent
            // but not stored in the created call, whose name and dialed number start as empty
            // strings.
            Int32 result = AgatConnectorCore.MakeCall(Owner.Owner.Handle, extension_, number_, callerName_, 
                out callID);
            if (result != 0) throw new AgatInfinityConnectorException("MakeCall error code " + result.ToString());

            return InternalCreateCall(callID, extension_, number_);
        }

        protected override BaseCall InternalCreateCall(String callID_, String extension_, String number_ = "", String name_ = "", String dialedNumber_ = "")
        {
            return new AgatCall(this, callID_, extension_, number_, name_, dialedNumber_);
        }

        #endregion
    }
}
