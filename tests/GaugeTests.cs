/*
 * Tests the connections manager and the form against stubs/gauge processes opened at /dev/ttyUSB9x
 * paths. GAUGE_PORTS points the ManagementObjectSearcher at /tmp/gauge-test-ports. xUnit builds a
 * fresh instance per test, so each test gets a new manager, a new form and an empty table.
 * startGauge launches the gauges and Dispose kills them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using gaugeConnectionManager;
using Xunit;

namespace SCPITester.Tests
{
    // Runs on stubs/gauge stand-ins, at ports that meet no real one.
    public class GaugeTests : IDisposable
    {
        private List<Process> gauges = new List<Process>();
        private GaugeConnectionsManagerClass manager = new GaugeConnectionsManagerClass();
        /// <summary>
        /// Also stored in Program.myFormObject, so code that reaches the window through that static
        /// field sees this form. The discovery test relies on the scan hiding this form's banner.
        /// </summary>
        private Form1 form = Program.myFormObject = new Form1();

        public GaugeTests()
        {
            Environment.SetEnvironmentVariable("GAUGE_PORTS", "/tmp/gauge-test-ports");
            // Clears the rows written by earlier tests' gauges, because each started gauge writes
            // its own row to this table.
            File.Delete("/tmp/gauge-test-ports");
        }

        public void Dispose()
        {
            foreach (Process gauge in gauges)
            {
                // Sends the default kill signal, then waits on both the kill command and the
                // gauge, so no gauge process outlives the test.
                Process.Start("kill", gauge.Id.ToString()).WaitForExit();
                gauge.WaitForExit();
            }
        }

        private void startGauge(string port, string caption, string id)
        {
            File.Delete(port); // a link left from elsewhere would end the wait below too soon
            string gauge = AppDomain.CurrentDomain.BaseDirectory + "/../../../../stubs/gauge";
            gauges.Add(Process.Start(new ProcessStartInfo(gauge, port + " \"" + caption + "\" " + id) { UseShellExecute = false }));
            // Polls for the port path every 100 ms, at most 50 times, so about 5 seconds in all.
            // On timeout it returns without error and the test goes on.
            for (int i = 0; i < 50 && !File.Exists(port); i++)
                Thread.Sleep(100);
        }

        private static string fields(GaugeId id)
        {
            return string.Join(" ", id.Make, id.Model, id.SerialNumber, id.FirmwareRevision);
        }

        [Fact]
        public void GaugeIdTakesFourFieldsAndThrowsOnFewer()
        {
            GaugeId gaugeId = new GaugeId();
            // Five fields load the first four, and the fifth is dropped.
            gaugeId.LoadFromString("A,B,C,D,E");
            Assert.Equal("A B C D", fields(gaugeId));
            Assert.Throws<IndexOutOfRangeException>(() => gaugeId.LoadFromString("A,B,C"));
        }

        [Fact]
        public void DiscoveryListsPortsWhoseCaptionHoldsAGaugeName()
        {
            startGauge("/dev/ttyUSB92", "MSP430", "A,B,C,D");
            File.Delete("/tmp/gauge-test-ports"); // so /dev/ttyUSB92 has no row
            startGauge("/dev/ttyUSB90", "USB Serial Device", "A,B,C,D");
            startGauge("/dev/ttyUSB91", "Communications Port", "A,B,C,D");
            form.Show();
            form.scanningSerialPortsPanel.Visible = true;
            // Expected: a "USB Serial Device" caption matches and "Communications Port" does not.
            // A port with no table row is missed even with MSP430 in its caption. The scan must
            // also hide the banner shown just above.
            List<string> ports = manager.getListOfComportsWithMSP430FriendlyName();
            Assert.Contains("/dev/ttyUSB90", ports);
            Assert.DoesNotContain("/dev/ttyUSB91", ports);
            Assert.DoesNotContain("/dev/ttyUSB92", ports);
            Assert.False(form.scanningSerialPortsPanel.Visible);
        }

        [Fact]
        public void IdentificationFillsTheIdOrSaysNoDeviceFound()
        {
            startGauge("/dev/ttyUSB90", "MSP430", "A,B,C,D");
            startGauge("/dev/ttyUSB91", "MSP430", "A,B");
            Assert.Equal("A B C D", fields(manager.findDeviceIDFromComPortName("/dev/ttyUSB90")));
            // A two-field ID reply and a port with no gauge at all both yield the same "No device
            // found at" text.
            Assert.Equal("No device found at /dev/ttyUSB91", manager.findDeviceIDFromComPortName("/dev/ttyUSB91").IDstring);
            Assert.Equal("No device found at /dev/ttyUSB99", manager.findDeviceIDFromComPortName("/dev/ttyUSB99").IDstring);
        }

        [Fact]
        public void UpkeepAddsNewPortsRemovesGoneOnesAndKeepsKnownOnes()
        {
            startGauge("/dev/ttyUSB90", "MSP Application UART1", "A,B,C,D");
            startGauge("/dev/ttyUSB91", "MSP Application UART1", "A,B,C,D");
            GaugeId known = new GaugeId();
            var dictionary = new Dictionary<string, GaugeId> { { "/dev/ttyUSB91", known }, { "/dev/ttyUSB98", known } };
            manager.manageDeviceDictionaryEntries(dictionary);
            // The known /dev/ttyUSB91 stays first, the absent /dev/ttyUSB98 is removed, and the
            // newly found /dev/ttyUSB90 is added after it.
            Assert.Equal(new[] { "/dev/ttyUSB91", "/dev/ttyUSB90" }, dictionary.Keys);
            // Kept entries are not identified again, so the same object remains in place.
            Assert.Same(known, dictionary["/dev/ttyUSB91"]);
            Assert.Equal("A B C D", fields(dictionary["/dev/ttyUSB90"]));
        }

        [Fact]
        public void AutoConnectTickListsTheGaugesFound()
        {
            startGauge("/dev/ttyUSB90", "Silicon Labs (CDC)", "Acme,DPG-100,SN1234,1.2");
            form.autoConnectTimer_Tick(null, EventArgs.Empty);
            Assert.Equal("/dev/ttyUSB90: Acme DPG-100 SN1234 1.2", Assert.Single(form.connectedGaugesListBox.Items));
        }

        [Fact]
        public void AutoConnectTimeoutStopsAutoConnect()
        {
            // The constructor starts the timer, so it is already enabled before this call.
            Assert.True(form.autoConnectTimer.Enabled);
            form.autoConnectTimeoutMethod();
            Assert.False(form.autoConnectTimer.Enabled);
        }
    }
}
