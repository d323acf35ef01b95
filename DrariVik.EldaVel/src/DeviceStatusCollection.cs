/*
 * DeviceStatus pairs a device ID string with a port number. The collection finds an entry by ID,
 * which the LAN controller uses to fill in a caller-ID event's port.
 */
using System;
using System.Collections.ObjectModel;

namespace DrariVik.EldaVel
{
    public class DeviceStatus
    {
        private int _portNo;
        public int PortNo
        {
            set { this._portNo = value; }
            get { return this._portNo; }
        }

        private string _deviceID;
        public string DeviceID
        {
            set { this._deviceID = value; }
            get { return this._deviceID; }
        }	
    }

    public class DeviceStatusCollection : Collection<DeviceStatus>
    {
        /// <summary>
        /// Returns the first entry whose DeviceID equals the argument in an ordinal, case-sensitive
        /// comparison, or null when none does. An entry whose DeviceID is null makes the search
        /// throw.
        /// </summary>
        public DeviceStatus FindDevice(string sDeviceID)
        {
            foreach (DeviceStatus status in base.Items)
            {
                if (status.DeviceID.Equals(sDeviceID))
                    return status;
            }

            return null;
        }
    }
}
