using System;
using System.Data;
using System.Text;

namespace DeviceConnections
{
    /// <summary>Connection to one InBio controller through its PullSDK</summary>
    public class DeviceConnection
    {
        /// <summary>Types of device</summary>
        public enum DevicesType { INBIO, INBIO_KEY }

        private IntPtr _handle = IntPtr.Zero;
        private string _ip;
        private string _port;

        /// <summary>Type of the device</summary>
        public DevicesType DeviceType { get; private set; }
        /// <summary>Device identification</summary>
        public string IdDevice { get; private set; }
        /// <summary>Name of the device</summary>
        public string Name { get; private set; }
        /// <summary>True when the device pushes its data through ADMS</summary>
        public bool IsAdms { get; private set; }
        /// <summary>True while the device answers</summary>
        public bool Connected
        {
            // A zero handle means not connected; only Connect and CheckConnection set the handle.
            get { return _handle != IntPtr.Zero; }
        }

        /// <summary>Connection of a Devices row</summary>
        public DeviceConnection(DataRow row)
        {
            IdDevice = row["idDevices"].ToString();
            Name = row["name"].ToString();
            // The type column must hold an exact DevicesType name, INBIO or INBIO_KEY, or
            // Enum.Parse throws.
            DeviceType = (DevicesType)Enum.Parse(typeof(DevicesType), row["type"].ToString());
            // Only 1 counts as ADMS; any other number gives false.
            IsAdms = Convert.ToInt32(row["isAdms"]) == 1;
            _ip = row["ip"].ToString();
            _port = row["port"].ToString();
        }

        /// <summary>Connect to the device</summary>
        public bool Connect()
        {
            _handle = PullSDK.Connect(string.Format("protocol=TCP,ipaddress={0},port={1},timeout=2000,passwd=", _ip, _port));
            return Connected;
        }

        /// <summary>Read (0), write (1) or delete (2) rows of a table; result holds what was read, else the error</summary>
        public bool InbioData(int operation, string table, string data, string filter, string options, out string result)
        {
            int ret;
            result = "";
            if (operation == 0)
            {
                // The whole 1 MB buffer is decoded, so the text ends in zero characters, and
                // readers of result must skip them.
                byte[] buffer = new byte[1024 * 1024];
                ret = PullSDK.GetDeviceData(_handle, ref buffer[0], buffer.Length, table, data, filter, options);
                result = Encoding.ASCII.GetString(buffer);
            }
            else if (operation == 1)
            {
                ret = PullSDK.SetDeviceData(_handle, table, data, options);
            }
            else
            {
                ret = PullSDK.DeleteDeviceData(_handle, table, data, options);
            }
            // A negative return is an SDK error; result then holds this message instead of any
            // data read.
            if (ret < 0)
            {
                result = string.Format("Error {0} on table {1} of device {2}", ret, table, Name);
            }
            return ret >= 0;
        }

        /// <summary>Restart the device</summary>
        public bool Restart()
        {
            return PullSDK.ControlDevice(_handle, 3, 0, 0, 0, 0, "") >= 0;
        }

        /// <summary>Ask the device for its time zones; when it doesn't answer it is no longer connected</summary>
        public bool CheckConnection()
        {
            string result;
            if (!InbioData(0, "timezone", "TimezoneId", "", "", out result))
            {
                // A failed read drops the handle, so Connected turns false for good, since only
                // the Devices constructor calls Connect.
                _handle = IntPtr.Zero;
            }
            return Connected;
        }

        /// <summary>Write the time zones of the database to the device</summary>
        public bool SendInbioInformation()
        {
            string data = "";
            foreach (DataRow row in new AccessLogic.AccessEntities.Schedules().GetTimeZones().Rows)
            {
                // startTime goes in the high 16 bits and endTime in the low 16 bits. For example,
                // 800 and 1800 give 800 × 65536 + 1800 = 52430600, and that value is used for
                // every weekday.
                int time = (Convert.ToInt32(row["startTime"]) << 16) + Convert.ToInt32(row["endTime"]);
                data += string.Format("TimezoneId={0}\tSunTime1={1}\tMonTime1={1}\tTueTime1={1}\tWedTime1={1}\tThuTime1={1}\tFriTime1={1}\tSatTime1={1}\r\n", row["idTimeZones"], time);
            }
            string result;
            return InbioData(1, "timezone", data, "", "", out result);
        }

        /// <summary>Delete the users, authorizations and time zones of the device</summary>
        public bool ClearAllData()
        {
            string result;
            // The && stops at the first failed delete, so the tables after it are left on the
            // device.
            return InbioData(2, "user", "", "", "", out result) && InbioData(2, "userauthorize", "", "", "", out result)
                && InbioData(2, "timezone", "", "", "", out result);
        }
    }
}
