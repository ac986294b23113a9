/*
 * Drives the connector that the factory makes through its public interface, and checks expected
 * events and call states. Each test builds a fresh connector and connects with a list of
 * extensions in the connection string. It then opens call managements by extension and records
 * Connected, Disconnected, CallCreated and CallDeleted in order in _events. The first group covers
 * each operation, from connecting to conferences. The second covers error codes, an empty
 * extension list, repeated Connect and Disconnect, and opening before the monitor can start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AgatConnector;
using AgatInfinityConnector;
using Xunit;

namespace AgatConnector.Tests
{
    /// <summary>
    /// Each test starts as a host does, on the stand-in of the native library, which reports on
    /// the test's thread.
    /// </summary>
    public class ConnectorTests
    {
        #region Helpers

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so these fields start empty every
        /// time.
        /// </summary>
        private readonly IAgatInfinityConnector _connector = new AgatConnectorFactory().CreateInstance(new Control());
        private readonly Dictionary<String, BaseCallManagement> _callManagements = new Dictionary<String, BaseCallManagement>();
        private readonly List<String> _events = new List<String>();

        /// <summary>
        /// The default connects three extensions, 101, 102 and 103, which Talk and most tests rely
        /// on.
        /// </summary>
        private void Connect(String extensions_ = "101,102,103")
        {
            // Handlers are attached before Connect so that the Connected event is recorded.
            // Calling this helper twice would attach them twice.
            _connector.Connected += (sender_, e_) => _events.Add("Connected");
            _connector.Disconnected += (sender_, e_) => _events.Add("Disconnected");
            _connector.Connect("Server=localhost;Extensions=" + extensions_, false);
            return;
        }

        private void Open(params String[] extensions_)
        {
            foreach (String extension in extensions_)
            {
                BaseCallManagement callManagement = _connector.GetCallManagementRoutine().GetCallManagement(extension, "");
                // The state is logged when CallCreated fires, before any state report, so the
                // tests expect Unknown here.
                callManagement.CallCreated += (sender_, e_) => _events.Add("Created " + extension + " " + ((BaseCall)sender_).State);
                callManagement.CallDeleted += (sender_, e_) => _events.Add("Deleted " + extension);
                // Opening an extension again replaces the entry here, while the routine keeps
                // both.
                _callManagements[extension] = callManagement;
            }
            return;
        }

        private BaseCall CallOf(String extension_)
        {
            // Single throws unless the extension holds exactly one call, so each use also checks
            // that count.
            return _callManagements[extension_].Calls.Values.Single();
        }

        /// <summary>
        /// 101 calls 102, which answers; returns 101's call.
        /// </summary>
        private BaseCall Talk()
        {
            Connect();
            Open("101", "102", "103");
            // 101 dials 102 with Bob as caller name, and the call ringing at 102 is then answered
            // there.
            BaseCall call = _callManagements["101"].MakeCall("102", "Bob");
            CallOf("102").Answer();
            return call;
        }

        #endregion

        #region Jobs

        [Fact]
        public void FactoryMakesNewUnconnectedConnectors()
        {
            AgatConnectorFactory factory = new AgatConnectorFactory();
            Control control = new Control();
            IAgatInfinityConnector first = factory.CreateInstance(control);

            Assert.Equal("Agat UX", factory.FactoryName);
            Assert.Equal("Agat UX", factory.ToString());
            // Each CreateInstance call is expected to return a new connector, even for the same
            // control.
            Assert.NotSame(first, factory.CreateInstance(control));
            Assert.False(first.IsConnected);
        }

        [Fact]
        public void ConnectRaisesConnected()
        {
            Connect();
            Assert.True(_connector.IsConnected);
            Assert.Equal(new[] { "Connected" }, _events);
        }

        [Fact]
        public void DisconnectRaisesDisconnected()
        {
            Connect();
            Open("101");
            _connector.Disconnect();
            Assert.False(_connector.IsConnected);
            Assert.Equal(new[] { "Connected", "Disconnected" }, _events);

            // Connected again, the same connector starts the call monitor on the new handle.
            _connector.Connect("Extensions=101,102", false);
            Open("102");
            // The management of 101 opened before the disconnect is used again, so the test also
            // checks that it still works on the new connection.
            _callManagements["101"].MakeCall("102", "");
            Assert.Equal(CallState.Ringing, CallOf("102").State);
        }

        [Fact]
        public void GetExtensionsNamesEachExtension()
        {
            Connect("201,202");
            XElement xml = XElement.Parse(_connector.GetExtensions());
            // Casting a missing attribute to String gives null, which would fail the comparison.
            Assert.Equal(new[] { "201", "202" }, xml.Elements("Extension").Select(element_ => (String)element_.Attribute("Number")));
        }

        [Fact]
        public void MakeCallReturnsTheHeldCallAndRingsTheOtherExtension()
        {
            Connect();
            Open("101", "102");
            BaseCall call = _callManagements["101"].MakeCall("102", "Bob");

            Assert.Same(call, CallOf("101"));
            Assert.Equal(CallState.Dialing, call.State);
            Assert.Equal("101", CallOf("102").Number);
            // 101's call is recorded before 102's, and both while still Unknown. State changes are
            // checked through State afterwards, since _events logs only creation and deletion.
            Assert.Equal(new[] { "Connected", "Created 101 Unknown", "Created 102 Unknown" }, _events);
            Assert.Equal(CallState.Ringing, CallOf("102").State);
        }

        [Fact]
        public void AnswerConnectsBothCalls()
        {
            BaseCall call = Talk();
            Assert.Equal(CallState.Connected, call.State);
            Assert.Equal(CallState.Connected, CallOf("102").State);
        }

        [Fact]
        public void DropDeletesBothCalls()
        {
            Talk().Drop();
            Assert.Empty(_callManagements["101"].Calls);
            Assert.Empty(_callManagements["102"].Calls);
            // Only the deletions are compared, in the order 101 then 102.
            Assert.Equal(new[] { "Deleted 101", "Deleted 102" }, _events.Where(event_ => event_.StartsWith("Deleted")));
        }

        [Fact]
        public void HoldAndUnHold()
        {
            BaseCall call = Talk();
            call.Hold();
            Assert.Equal(CallState.Held, call.State);
            call.UnHold();
            Assert.Equal(CallState.Connected, call.State);
        }

        [Fact]
        public void QuickTransferHandsTheCallOn()
        {
            Talk().QuickTransfer("103", "Carol");

            Assert.Empty(_callManagements["101"].Calls);
            Assert.Equal(CallState.Ringing, CallOf("103").State);
            BaseCall other = CallOf("102");
            // After the transfer, the call left at 102 shows 103 as number, Carol as name and 103
            // as dialed number.
            Assert.Equal(new[] { "103", "Carol", "103" }, new[] { other.Number, other.Name, other.DialedNumber });
        }

        [Fact]
        public void QuickConferenceRingsTheThirdExtension()
        {
            BaseCall call = Talk();
            call.QuickConference("103", "");

            Assert.Equal(CallState.Ringing, CallOf("103").State);
            Assert.Equal(CallState.Connected, call.State);
            Assert.Equal(CallState.Connected, CallOf("102").State);
        }

        [Fact]
        public void StartAndFinishTransfer()
        {
            BaseCall call = Talk();
            call.StartTransfer("103", "Carol");
            Assert.Equal(CallState.Held, call.State);
            Assert.Equal(CallState.Ringing, CallOf("103").State);

            call.FinishTransfer();
            Assert.Empty(_callManagements["101"].Calls);
            Assert.Equal("103", CallOf("102").Number);
            Assert.Equal(CallState.Ringing, CallOf("103").State);
        }

        [Fact]
        public void StartAndFinishConference()
        {
            BaseCall call = Talk();
            call.StartConference("103", "");
            Assert.Equal(CallState.Held, call.State);
            CallOf("103").Answer();

            call.FinishConference();
            Assert.Same(call, CallOf("101"));
            Assert.Equal(CallState.Connected, call.State);
            Assert.Equal(CallState.Connected, CallOf("102").State);
            Assert.Equal(CallState.Connected, CallOf("103").State);
        }

        #endregion

        #region Rules and error paths

        [Fact]
        public void NativeErrorsSurfaceWithTheirCode()
        {
            // Before Connect, GetExtensions is expected to fail with code 1 in its message. After
            // Talk, answering 101's call gives code 4, and dialing an empty number gives code 5.
            Assert.Equal("GetExtensions error code 1", Assert.Throws<AgatInfinityConnectorException>(() => _connector.GetExtensions()).Message);
            BaseCall call = Talk();
            Assert.Equal("AnswerCall error code 4", Assert.Throws<AgatInfinityConnectorException>(() => call.Answer()).Message);
            Assert.Equal("MakeCall error code 5", Assert.Throws<AgatInfinityConnectorException>(() => _callManagements["101"].MakeCall("", "")).Message);
        }

        [Fact]
        public void NoExtensionsLeavesTheConnectorNotConnected()
        {
            // An empty extension list is expected to leave the connector unconnected without
            // raising Connected.
            Connect("");
            Assert.False(_connector.IsConnected);
            Assert.Empty(_events);
        }

        [Fact]
        public void SecondConnectThrowsAndSecondDisconnectDoesNothing()
        {
            Connect();
            // A second Connect while connected throws. The second Disconnect below raises no
            // second Disconnected event.
            Assert.Throws<AgatInfinityConnectorException>(() => _connector.Connect("Extensions=101", false));
            _connector.Disconnect();
            _connector.Disconnect();
            Assert.Equal(new[] { "Connected", "Disconnected" }, _events);
        }

        [Fact]
        public void CallManagementNeedsTheMonitorAndRetriesItsStart()
        {
            // Open fails before Connect with the monitor start error. After Connect the same Open
            // succeeds, so the failed attempt does not block a later one.
            Assert.Equal("CallsMonitorStart error code 1", Assert.Throws<AgatInfinityConnectorException>(() => Open("101")).Message);
            Connect();
            Open("101");
            _callManagements["101"].MakeCall("555", "");
            Assert.Equal(CallState.Dialing, CallOf("101").State);
        }

        #endregion
    }
}
