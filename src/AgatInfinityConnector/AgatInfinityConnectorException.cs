using System;

namespace AgatInfinityConnector
{
    /// <summary>
    /// Thrown by the connector classes when an operation fails.
    /// </summary>
    public class AgatInfinityConnectorException : Exception
    {
        #region Constructor

        public AgatInfinityConnectorException(String message_) : base(message_) { }

        #endregion
    }
}
