/*
 * Holds one gauge's identity, parsed from a comma-separated reply, and keeps the raw text
 * alongside it.
 */
using System;

namespace gaugeConnectionManager
{
    class GaugeId
    {
        public string Make;
        public string Model;
        public string SerialNumber;
        public string FirmwareRevision;
        public string IDstring;

        public void LoadFromString(string RawIdString)
        {
            IDstring = RawIdString;
            // There must be at least four fields or indexing throws; extra fields are ignored, and
            // IDstring is already set by then.
            string[] fields = RawIdString.Split(',');
            Make = fields[0];
            Model = fields[1];
            SerialNumber = fields[2];
            FirmwareRevision = fields[3];
        }
    }
}
