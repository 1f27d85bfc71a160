using System.Data;

namespace AccessLogic.AccessEntities
{
    /// <summary>Moviments of employees</summary>
    public class EmployeeMoviments
    {
        /// <summary>Numbers of table {0} whose last moviment on the devices {1} was an entry</summary>
        internal const string LastEntries = "SELECT number FROM {0} m WHERE entry = 1 AND idDevices IN ({1}) AND date = (SELECT MAX(date) FROM {0} WHERE number = m.number AND idDevices IN ({1}))";

        /// <summary>Employees inside the devices' zone</summary>
        public DataTable GetEmployeesLastMoviment(string devicesIds)
        {
            // devicesIds goes into the SQL text as it is, so it must already be a quoted,
            // comma-separated list such as 'A', 'B'.
            return DataBase.GetDataTable(string.Format(LastEntries, "EmployeeMoviments", devicesIds));
        }
    }
}
