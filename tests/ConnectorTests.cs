using System;
using System.Windows.Forms;
using AgatConnector;
using AgatInfinityConnector;
using Xunit;

namespace AgatConnector.Tests
{
    public class ConnectorTests
    {
        #region Jobs

        [Fact]
        public void FactoryMakesNewUnconnectedConnectors()
        {
            AgatConnectorFactory factory = new AgatConnectorFactory();
            Control control = new Control();
            IAgatInfinityConnector first = factory.CreateInstance(control);

            Assert.Equal("Agat UX", factory.FactoryName);
            Assert.Equal("Agat UX", factory.ToString());
            Assert.NotSame(first, factory.CreateInstance(control));
            Assert.False(first.IsConnected);
        }

        #endregion
    }
}
