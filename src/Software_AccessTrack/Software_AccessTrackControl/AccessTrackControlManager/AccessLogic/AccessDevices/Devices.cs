using System.Data;

namespace AccessLogic.AccessDevices
{
    /// <summary>Devices of the database</summary>
    public class Devices
    {
        /// <summary>Set the device's last communication to now</summary>
        public void UpdateDevicesLastCommunication(string idDevices)
        {
            // The time stored is the database's local time, not UTC; only the row whose idDevices
            // equals $0 changes.
            DataBase.Execute("UPDATE Devices SET lastCommunication = datetime('now', 'localtime') WHERE idDevices = $0", idDevices);
        }

        /// <summary>Every device</summary>
        public DataTable GetAllDevices()
        {
            return DataBase.GetDataTable("SELECT * FROM Devices");
        }
    }
}
