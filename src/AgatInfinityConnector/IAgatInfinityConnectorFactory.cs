using System;
using System.Windows.Forms;

namespace AgatInfinityConnector
{
    /// <summary>
    /// The entry point that the host program loads: it makes connectors bound to a control.
    /// </summary>
    public interface IAgatInfinityConnectorFactory
    {
        #region Interface

        IAgatInfinityConnector CreateInstance(Control callbackControl_);

        String FactoryName { get; }

        #endregion
    }
}
