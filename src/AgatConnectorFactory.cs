/*
 * Creates AgatConnector instances for the connector factory interface and names itself with a
 * fixed display string. ToString returns the same string, so anything that lists factories through
 * ToString shows that name.
 */
using System.Windows.Forms;
using AgatInfinityConnector;

namespace AgatConnector
{
    public class AgatConnectorFactory : IAgatInfinityConnectorFactory
    {
        #region InterfaceImplementation

        public IAgatInfinityConnector CreateInstance(Control callbackControl_)
        {
            return new AgatConnector(callbackControl_);
        }

        public string FactoryName
        {
            get
            {
                return ("Agat UX");
            }
        }

        public override string ToString()
        {
            return FactoryName;
        }

        #endregion
    }
}
