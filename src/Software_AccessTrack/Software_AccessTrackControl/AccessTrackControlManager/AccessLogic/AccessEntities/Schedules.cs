using System;
using System.Data;

namespace AccessLogic.AccessEntities
{
    /// <summary>Schedules and time zones</summary>
    public class Schedules
    {
        /// <summary>Employees scheduled on the device on that day</summary>
        public DataTable GetTimeZonesEmployeesSchedulesToSync(DateTime day, string idDevice)
        {
            // $1 is the day as yyyy-MM-dd, so a schedule counts from its start day through its end
            // day, both included.
            return DataBase.GetDataTable("SELECT number, doorsInBio FROM TimeZonesEmployeesSchedules WHERE idDevices = $0 AND date(startDate) <= $1 AND date(endDate) >= $1", idDevice, day.ToString("yyyy-MM-dd"));
        }

        /// <summary>All time zones</summary>
        public DataTable GetTimeZones()
        {
            return DataBase.GetDataTable("SELECT * FROM TimeZones");
        }
    }
}
