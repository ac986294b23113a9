using System;

namespace AgatInfinityConnector
{
    /// <summary>
    /// A connection to a telephone exchange, as the host program drives it.
    /// </summary>
    public interface IAgatInfinityConnector
    {
        #region Interface

        event EventHandler Connected;
        event EventHandler Disconnected;

        void Connect(String connectionString_, bool alwaysKeepConnection_);
        void Disconnect();
        bool IsConnected { get; }
        String GetExtensions();
        BaseCallManagementRoutine GetCallManagementRoutine();

        #endregion
    }
}
