using System.Collections;
using System.Data;

namespace DeviceConnections
{
    /// <summary>The devices of the database and their connections</summary>
    public class Devices
    {
        /// <summary>Every device, DeviceConnection by IdDevice</summary>
        public Hashtable AllDevices = new Hashtable();

        /// <summary>Load every device of the database and connect it</summary>
        public Devices()
        {
            foreach (DataRow row in new AccessLogic.AccessDevices.Devices().GetAllDevices().Rows)
            {
                DeviceConnection device = new DeviceConnection(row);
                // A device that fails to connect is still kept, with Connected false.
                device.Connect();
                // Hashtable.Add throws when idDevices repeats, which stops the whole load.
                AllDevices.Add(device.IdDevice, device);
            }
        }
    }
}
