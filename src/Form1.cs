/*
 * Shows the serial-port gauges found on each auto-connect tick. The constructor docks a hidden
 * scanning banner, the gauge list and a status label, then starts a 3-second Windows Forms timer.
 * Each tick shows the banner, has the connections manager update the port-to-GaugeId dictionary in
 * place, and rebuilds the list from it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using gaugeConnectionManager;

namespace SCPITester
{
    /// <summary>
    /// Main window: each auto-connect tick scans the serial ports and lists the gauges found.
    /// </summary>
    public class Form1 : Form
    {
        public Panel scanningSerialPortsPanel = new Panel();
        public ListBox connectedGaugesListBox = new ListBox();
        public Label autoConnectStatusLabel = new Label();
        public Timer autoConnectTimer = new Timer();
        private GaugeConnectionsManagerClass gaugeConnectionsManager = new GaugeConnectionsManagerClass();
        /// <summary>
        /// Keyed by port name and kept for the form's lifetime. The manager edits it in place, and
        /// the tests expect ports already present to keep their GaugeId object.
        /// </summary>
        private Dictionary<string, GaugeId> portName_GaugeIdDictionary = new Dictionary<string, GaugeId>();

        public Form1()
        {
            Text = "SCPI Tester";
            scanningSerialPortsPanel.Controls.Add(new Label { Text = "Scanning serial ports...", Dock = DockStyle.Fill });
            scanningSerialPortsPanel.Dock = DockStyle.Top;
            scanningSerialPortsPanel.Visible = false;
            autoConnectStatusLabel.Dock = DockStyle.Bottom;
            connectedGaugesListBox.Dock = DockStyle.Fill;
            Controls.Add(connectedGaugesListBox);
            Controls.Add(scanningSerialPortsPanel);
            Controls.Add(autoConnectStatusLabel);
            autoConnectTimer.Interval = 3000;
            autoConnectTimer.Tick += autoConnectTimer_Tick;
            autoConnectTimer.Start();
        }

        public void autoConnectTimer_Tick(object sender, EventArgs e)
        {
            scanningSerialPortsPanel.Visible = true;
            // Lets the banner paint before the scan, which runs on the UI thread and blocks it
            // until the manager returns.
            Application.DoEvents();
            gaugeConnectionsManager.manageDeviceDictionaryEntries(portName_GaugeIdDictionary);
            // The list is cleared and refilled on every tick, so ports dropped from the dictionary
            // also vanish from the list.
            connectedGaugesListBox.Items.Clear();
            foreach (var pair in portName_GaugeIdDictionary)
            {
                GaugeId id = pair.Value;
                // FirmwareRevision, parsed last, is unset when the port gave no full ID.
                connectedGaugesListBox.Items.Add(pair.Key + ": " + (id.FirmwareRevision == null ? id.IDstring
                    : string.Join(" ", id.Make, id.Model, id.SerialNumber, id.FirmwareRevision)));
            }
        }

        public void autoConnectTimeoutMethod()
        {
            // After the stop, no further ticks or scans run unless the timer is started again. The
            // label tells the user why.
            autoConnectTimer.Stop();
            autoConnectStatusLabel.Text = "Auto-connect stopped: the port scan took too long.";
        }
    }
}
