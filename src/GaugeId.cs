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

        /// <summary>
        /// Expects at least four comma-separated fields, as in "Make,Model,SN,Rev"; fewer throws
        /// IndexOutOfRangeException, and any extra fields are ignored.
        /// </summary>
        public void LoadFromString(string RawIdString)
        {
            IDstring = RawIdString;
            string[] tempID = RawIdString.Split(',');
            Make = tempID[0];
            Model = tempID[1];
            SerialNumber = tempID[2];
            FirmwareRevision = tempID[3];
        }
    }
}
