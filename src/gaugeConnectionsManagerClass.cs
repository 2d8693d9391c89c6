/*
 * Finds serial ports whose Windows caption marks them as gauges and keeps a map from port name to
 * gauge identity in step with them. manageDeviceDictionaryEntries gets the matching port list,
 * then probes only newly seen ports with "*IDN?". It removes entries whose ports have gone. One
 * shared SerialPort does every probe, so probes run one after another, and each probe closes the
 * port when it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Management;

namespace gaugeConnectionManager
{
    class GaugeConnectionsManagerClass
    {
        public static Dictionary<string, string> portDictionary = new Dictionary<string, string>();
        private SerialPort serialPort1;
        private GaugeId GaugeIdObject = new GaugeId();
        private ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SERIALPORT");

        public GaugeConnectionsManagerClass()
        {
            serialPort1 = new SerialPort();
            serialPort1.BaudRate = 38400;
            serialPort1.ReadBufferSize = 400000;
        }
        /// <summary>
        /// Mutates and returns the same dictionary. For example, with entries {COM3, COM5} and a
        /// scan finding {COM3, COM7}, COM7 is probed and added, COM5 is removed, and COM3 keeps its
        /// earlier result.
        /// </summary>
        public Dictionary<string, GaugeId> manageDeviceDictionaryEntries(Dictionary<string, GaugeId> portName_GaugeIdDictionary)
        {
            List<string> serialPorts = getListOfComportsWithMSP430FriendlyName();

            foreach(string s in serialPorts)
            {
                if (!portName_GaugeIdDictionary.ContainsKey(s))
                {
                    portName_GaugeIdDictionary.Add(s, findDeviceIDFromComPortName(s));
                }
            }
            // Iterates a ToList snapshot because removing from a Dictionary while enumerating it
            // throws.
            foreach(var pair in portName_GaugeIdDictionary.ToList())
            {
                if (!serialPorts.Contains(pair.Key))
                {
                    portName_GaugeIdDictionary.Remove(pair.Key);
                }
            }
            return portName_GaugeIdDictionary;
        }

        public List<string> getListOfComportsWithMSP430FriendlyName()
        {
            List<string> listOfCOMPortsWithMSP430FriendlyNames = new List<string>();

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            String[] ArrayComPortsNames = SerialPort.GetPortNames();
            List<ManagementBaseObject> allCOMPortsFriendlyNames = searcher.Get().Cast<ManagementBaseObject>().ToList();

            foreach (var portName in ArrayComPortsNames)
            {
                // FirstOrDefault gives null when no WMI entry has this DeviceID, so the caption
                // falls back to the bare port name.
                var CIM_COMPort_Caption = allCOMPortsFriendlyNames.Where(p => p["DeviceID"].ToString() == portName)
                    .Select(q => q["Caption"].ToString()).FirstOrDefault()??portName;
                // Contains is case-sensitive, and any one substring is enough.
                if (
                    CIM_COMPort_Caption.Contains("Digital Pressure Gauge") || //GaugeVI.exe
                    CIM_COMPort_Caption.Contains("MSP430") || //This was the friendly name for an early sensor board
                    CIM_COMPort_Caption.Contains("(CDC)") || //This is used by the E1M (Hardware ID is 10C4: VID_10C4&PID_EA60)
                    CIM_COMPort_Caption.Contains("USB Serial Device") || //F18 Controller Board Hardware ID is 0451:POD_F182&Composite
                    CIM_COMPort_Caption.Contains("MSP Application UART1")
                    )
                {
                    listOfCOMPortsWithMSP430FriendlyNames.Add(portName);
                }
            }

            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
            // Hides the form's scanning panel and calls its timeout method only if the scan took
            // over 3000 ms; the list is returned either way.
            SCPITester.Program.myFormObject.scanningSerialPortsPanel.Visible = false;
            if (ts.TotalMilliseconds > 3000)
            {
                SCPITester.Program.myFormObject.autoConnectTimeoutMethod();
            }
            return listOfCOMPortsWithMSP430FriendlyNames;
        }

        public GaugeId findDeviceIDFromComPortName(string portName)
        {
            GaugeId tempID = new GaugeId();
            try
            {
                serialPort1.ReadTimeout = 500;
                serialPort1.WriteTimeout = 500;
                // PortName cannot be changed while the port is open. The 500 ms timeouts limit how
                // long a silent port blocks.
                serialPort1.Close();
                serialPort1.PortName = portName;

                serialPort1.Open();
                serialPort1.DiscardInBuffer();
                flushGaugeBuffer();
                serialPort1.WriteLine("*IDN?");
                string IdReturnString = serialPort1.ReadTo("\r");
                tempID.LoadFromString(IdReturnString);
            }
            catch
            {
                // A failed open, write, timeout or short reply still yields an entry. Because of
                // this, the port is not probed again while it stays listed.
                tempID.IDstring = "No device found at " + portName;
            }
            finally
            {
                if (serialPort1.IsOpen)
                    serialPort1.Close();
            }
            return tempID;
        }

        public void flushGaugeBuffer()
        {
            if (!serialPort1.IsOpen)
            {
                serialPort1.Open();
                Thread.Sleep(50);
            }
            // WriteLine appends NewLine, so "\r" goes out with the line terminator, followed by a
            // 50 ms pause.
            serialPort1.WriteLine("\r");
            Thread.Sleep(50);
        }
    }
}
