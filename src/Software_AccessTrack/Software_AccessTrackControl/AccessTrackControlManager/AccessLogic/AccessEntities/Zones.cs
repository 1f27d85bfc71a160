using System.Data;

namespace AccessLogic.AccessEntities
{
    /// <summary>Access zones and the authorizations kept while a zone is full</summary>
    public class Zones
    {
        /// <summary>Zone by its id</summary>
        public DataTable getAccessZonesById(string idZones)
        {
            return DataBase.GetDataTable("SELECT * FROM AccessZones WHERE idAccessZones = $0", idZones);
        }

        /// <summary>Zone that holds the device</summary>
        public DataTable getAccessZonesByDevice(string idDevice)
        {
            // A device in more than one zone gives several rows, and CheckAccessZoneCapacity uses
            // only the first.
            return DataBase.GetDataTable("SELECT z.* FROM AccessZones z JOIN AccessZonesDevices d ON d.idAccessZones = z.idAccessZones WHERE d.idDevices = $0", idDevice);
        }

        /// <summary>Devices of the zone</summary>
        public DataTable GetAllAccessZonesDevices(string idAccessZones)
        {
            return DataBase.GetDataTable("SELECT idDevices FROM AccessZonesDevices WHERE idAccessZones = $0", idAccessZones);
        }

        /// <summary>Keep an authorization taken off the device</summary>
        public void AddDevicesInbioAuthorizations(string idDevices, string strData)
        {
            // strData is a whole userauthorize record, ready to be written back to the device as
            // it is.
            DataBase.Execute("INSERT INTO DevicesInbioAuthorizations (idDevices, strData) VALUES ($0, $1)", idDevices, strData);
        }

        /// <summary>Authorizations kept for the device</summary>
        public DataTable GetDevicesInbioAuthorizations(string idDevices)
        {
            return DataBase.GetDataTable("SELECT * FROM DevicesInbioAuthorizations WHERE idDevices = $0", idDevices);
        }

        /// <summary>Forget a kept authorization</summary>
        public void DeleteDevicesInbioAuthorizations(string idDevicesInbioAuthorizations)
        {
            // This deletes by the row's own id, so the device's other kept authorizations stay.
            DataBase.Execute("DELETE FROM DevicesInbioAuthorizations WHERE idDevicesInbioAuthorizations = $0", idDevicesInbioAuthorizations);
        }
    }
}
