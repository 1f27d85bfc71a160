using System.Data;

namespace AccessLogic.AccessEntities
{
    /// <summary>Moviments of visitors</summary>
    public class VisitorMoviments
    {
        /// <summary>Visitors inside the devices' zone</summary>
        public DataTable GetVisitorsLastMoviment(string devicesIds)
        {
            // This uses the employees' query text; only the table name differs.
            return DataBase.GetDataTable(string.Format(EmployeeMoviments.LastEntries, "VisitorMoviments", devicesIds));
        }
    }
}
