/*
 * Runs the device-side operations of the device manager against connections held in _deviceList,
 * using the AccessLogic tables for zones, movements, schedules and device records.
 * CheckAccessZoneCapacity compares how many people have a last movement on a zone's devices with
 * the zone's maximum capacity. When the zone is full, it stores and then withdraws the
 * authorizations of users not counted there; below capacity, it replays the stored ones. The other
 * methods look up a device by id, require it to be connected, and most of them also stamp its last
 * communication in the database before acting.
 */
using System;
using AccessLogic;
using DeviceConnections;

namespace AccessTrackControlManager
{
    /// <summary>
    /// Class to managment of devices
    /// </summary>
    public partial class DeviceManager
    {
        /// <summary>
        /// Check and send authorizations to terminals that has 
        /// a capacity setting of active tags
        /// </summary>
        /// <param name="idDevice">ID Device that go to check</param>
        /// <param name="idZones">ZoneID associated to that device</param>
        public void CheckAccessZoneCapacity(string idDevice, string idZones)
        {
            string dataError = "";
            AccessLogic.AccessEntities.Zones zone = new AccessLogic.AccessEntities.Zones();
            System.Data.DataTable dtZone = null;
            // An empty idZones means the zone is resolved from the device instead; any other
            // value, including null, goes to the lookup by zone id.
            if (idZones != "")
            {
                dtZone = zone.getAccessZonesById(idZones);
            }
            else
            {
                dtZone = zone.getAccessZonesByDevice(idDevice);
            }

            // Only the first zone row is used, so a device linked to several zones is checked
            // against the first one returned.
            if (dtZone != null && dtZone.Rows.Count > 0)
            {
                int capacity = Convert.ToInt32(dtZone.Rows[0]["maxCapacity"]);
                string accessZonesID = dtZone.Rows[0]["idAccessZones"].ToString();
                // A maxCapacity of zero or less turns the check off, and the method then does
                // nothing.
                if (capacity > 0)
                {
                    System.Data.DataTable dtDevices = zone.GetAllAccessZonesDevices(accessZonesID);
                    string devicesIds = "";
                    if (dtDevices != null && dtDevices.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtDevices.Rows.Count; i++)
                        {
                            if (devicesIds != "")
                            {
                                devicesIds += ", ";
                            }
                            // Builds a quoted, comma-separated list of every device in the zone,
                            // e.g. devices A and B give 'A', 'B', so the movement queries cover
                            // the whole zone at once.
                            devicesIds += string.Format("\'{0}\'", dtDevices.Rows[i]["idDevices"].ToString());
                        }

                        AccessLogic.AccessEntities.EmployeeMoviments employeeMoviments = new AccessLogic.AccessEntities.EmployeeMoviments();
                        AccessLogic.AccessEntities.VisitorMoviments visitorMoviments = new AccessLogic.AccessEntities.VisitorMoviments();
                        System.Data.DataTable dtVisitorMoviments = visitorMoviments.GetVisitorsLastMoviment(devicesIds);
                        System.Data.DataTable dtEmployeeMoviments = employeeMoviments.GetEmployeesLastMoviment(devicesIds);
                        // If either movement query returns null, neither branch runs and the
                        // device authorizations are left as they are.
                        if (dtVisitorMoviments != null && dtEmployeeMoviments != null)
                        {
                            // Visitors and employees are counted together: with capacity 10, 6
                            // visitor rows plus 4 employee rows make 10, which takes the full-zone
                            // branch.
                            if ((dtVisitorMoviments.Rows.Count + dtEmployeeMoviments.Rows.Count) >= capacity)
                            {
                                // Each number is followed by ';' so the membership test below can
                                // match whole numbers only.
                                string idList = "";
                                foreach (System.Data.DataRow vMov in dtVisitorMoviments.Rows)
                                {
                                    idList += vMov["number"] + ";";
                                }

                                foreach (System.Data.DataRow eMov in dtEmployeeMoviments.Rows)
                                {
                                    idList += eMov["number"] + ";";
                                }

                                for (int i = 0; i < dtDevices.Rows.Count; i++)
                                {
                                    // Devices of the zone that are not in _deviceList, not of an
                                    // INBIO type, or not connected are skipped.
                                    if (_deviceList.ContainsKey(dtDevices.Rows[i]["idDevices"].ToString()))
                                    {
                                        DeviceConnection dev = (DeviceConnection)_deviceList[dtDevices.Rows[i]["idDevices"].ToString()];
                                        if ((dev.DeviceType == DeviceConnection.DevicesType.INBIO || dev.DeviceType == DeviceConnection.DevicesType.INBIO_KEY) && dev.Connected)
                                        {
                                            // The text returned through dataError is the device's
                                            // answer to this call and is parsed below as one
                                            // record per '\r'.
                                            dev.InbioData(0, "userauthorize", "*", "", "", out dataError);

                                            string[] ids = dataError.Split('\r');
                                            foreach (string id in ids)
                                            {
                                                // Skips the header row, which holds the field names,
                                                // and any fragment containing a NUL character.
                                                if (id.Contains("Pin") || id.Contains("\0"))
                                                {
                                                    continue;
                                                }

                                                // Removes the '\n' left over from splitting on '\r';
                                                // the remaining fields are pin, timezone and doors,
                                                // in that order.
                                                string[] properties = id.Replace("\n", "").Split(',');
                                                string idUser = properties[0];
                                                string tz = properties[1];
                                                string doors = properties[2];

                                                // Prefixing ';' lets the first entry match too: with
                                                // idList "12;34;", user "34" matches ";34;" while
                                                // user "3" does not.
                                                if (!(";" + idList).Contains(";" + idUser + ";"))
                                                {
                                                    // Rebuilds the record in the tab-separated
                                                    // Pin/AuthorizeTimezoneId/AuthorizeDoorId form
                                                    // ending in CRLF; this is the text later sent back
                                                    // unchanged from strData.
                                                    string authoData = string.Format("Pin={0}\tAuthorizeTimezoneId={1}\tAuthorizeDoorId={2}\r\n",
                                                        idUser, tz, doors);
                                                    
                                                    // The record is saved before the code-2 call on the
                                                    // device, so the below-capacity branch can replay it
                                                    // later.
                                                    zone.AddDevicesInbioAuthorizations(dev.IdDevice, authoData);
                                                    dev.InbioData(2, "userauthorize", "Pin=" + idUser, "", "", out _);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Below capacity, every authorization saved for each connected
                                // INBIO device of the zone is sent back to it.
                                for (int i = 0; i < dtDevices.Rows.Count; i++)
                                {
                                    if (_deviceList.ContainsKey(dtDevices.Rows[i]["idDevices"].ToString()))
                                    {
                                        DeviceConnection dev = (DeviceConnection)_deviceList[dtDevices.Rows[i]["idDevices"].ToString()];
                                        if ((dev.DeviceType == DeviceConnection.DevicesType.INBIO || dev.DeviceType == DeviceConnection.DevicesType.INBIO_KEY) && dev.Connected)
                                        {
                                            System.Data.DataTable dtAutho = zone.GetDevicesInbioAuthorizations(dtDevices.Rows[i]["idDevices"].ToString());
                                            if (dtAutho != null && dtAutho.Rows.Count > 0)
                                            {
                                                foreach (System.Data.DataRow row in dtAutho.Rows)
                                                {
                                                    if (dev.InbioData(1, "userauthorize", row["strData"].ToString(), "", "", out dataError))
                                                    {
                                                        // A saved row is deleted only after the device call
                                                        // succeeds, so rows that fail stay stored and are
                                                        // sent again on the next check.
                                                        zone.DeleteDevicesInbioAuthorizations(row["idDevicesInbioAuthorizations"].ToString());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restart device 
        /// </summary>
        /// <param name="idDevice">Device identification</param>
        /// <returns>True or false if the function to restart device is successful sending</returns>
        public bool RestartDevice(string idDevice)
        {
            // An unknown id returns false without touching the device or the database.
            if (!_deviceList.ContainsKey(idDevice))
            {
                return false;
            }
            else
            {
                DeviceConnection device = (DeviceConnection)_deviceList[idDevice];
                if (device.Connected)
                {
                    // The result is whatever Restart reports; unlike the methods below, no
                    // last-communication update is made here.
                    return device.Restart();
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Update last communication with device on the DataBase
        /// </summary>
        /// <param name="idDevices"></param>
        public void UpdateDeviceLastCommunication(string idDevices)
        {
            // A new Devices object is created on every call, so this method keeps no state between
            // calls.
            AccessLogic.AccessDevices.Devices dev = new AccessLogic.AccessDevices.Devices();
            dev.UpdateDevicesLastCommunication(idDevices);
        }

        /// <summary>
        /// Check if the devices is connected in network
        /// </summary>
        public void CheckDevices()
        {
            AccessLogic.AccessDevices.Devices device = new AccessLogic.AccessDevices.Devices();
            // Iterates the device set held by _acTrack.Devs rather than _deviceList, so it can
            // reach devices this manager did not look up.
            foreach (string idDevice in _acTrack.Devs.AllDevices.Keys)
            {
                 DeviceConnections.DeviceConnection dev=(DeviceConnections.DeviceConnection)_acTrack.Devs.AllDevices[idDevice];
                    
                if (dev.Connected)
                {
                    // Devices flagged IsAdms are skipped and never probed here.
                    if (!dev.IsAdms)
                    {
                        // The last-communication time is written only when the connection probe
                        // succeeds, so disconnected or unresponsive devices keep their old
                        // timestamp.
                        if (dev.CheckConnection())
                        {
                            device.UpdateDevicesLastCommunication(dev.IdDevice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Send the InBio information to the device
        /// </summary>
        /// <param name="deviceID">Device identification</param>
        /// <returns>True if the information was sent</returns>
        public bool SendInbioInformation(string deviceID)
        {
            if (!_deviceList.ContainsKey(deviceID))
            {
                return false;
            }
            else
            {
                DeviceConnection device = (DeviceConnection)_deviceList[deviceID];
                // Only INBIO and INBIO_KEY devices get this call; other types return false even
                // when connected.
                if (device.DeviceType == DeviceConnection.DevicesType.INBIO_KEY || device.DeviceType == DeviceConnection.DevicesType.INBIO)
                {
                    if (device.Connected)
                    {
                        // The timestamp is updated before sending, so it changes even if
                        // SendInbioInformation then returns false.
                        UpdateDeviceLastCommunication(deviceID);
                        return device.SendInbioInformation();
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Clear all data of the device
        /// </summary>
        /// <param name="deviceID">Device identification</param>
        /// <returns>True if the data was cleared</returns>
        public bool ClearAllData(string deviceID)
        {
            if (!_deviceList.ContainsKey(deviceID))
            {
                return false;
            }
            else
            {
                DeviceConnection device = (DeviceConnection)_deviceList[deviceID];
                if (device.Connected)
                {
                    // As with SendInbioInformation, the database is stamped before the clear,
                    // whatever its result.
                    UpdateDeviceLastCommunication(deviceID);
                    return device.ClearAllData();
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Delete data from controller, sync users, delete authorizations and user data
        /// </summary>
        /// <param name="idDevices">Device where will delete data and authorizations</param>
        public bool DeleteAndSyncUsers(string idDevices)
        {
            if (!_deviceList.ContainsKey(idDevices))
            {
                return false;
            }
            else
            {
                DeviceConnections.DeviceConnection device = (DeviceConnections.DeviceConnection)_deviceList[idDevices];

                if (device.Connected)
                {
                    UpdateDeviceLastCommunication(idDevices);
                    // The order matters: user data is deleted first, then user authorizations, and
                    // a failure at either step stops the method with false before any user is sent
                    // again.
                    AccessUtils.AccessUtils.Log.Info(string.Format("going to delete all user data on device {0}", device.Name));

                    string dataError;
                    // delete user data
                    if (device.InbioData(2, "user", "", "", "", out dataError))
                    {
                        // delete user authorize data
                        if (device.InbioData(2, "userauthorize", "", "", "", out dataError))
                        {
                            // Users are chosen by their schedules at the current local time, so
                            // the resend reflects only the schedules valid right now.
                            DateTime now = DateTime.Now; // synchronize users for todaY
                            AccessLogic.AccessEntities.Schedules schedules = new AccessLogic.AccessEntities.Schedules();
                            System.Data.DataTable dtUsers = schedules.GetTimeZonesEmployeesSchedulesToSync(now, device.IdDevice);
                            // Having no users to send is not an error; the method still returns
                            // true after the two deletions.
                            if (dtUsers != null && dtUsers.Rows.Count > 0) // has some user
                            {
                                for (int i = 0; i < dtUsers.Rows.Count; i++)
                                {
                                    int numberCard = Convert.ToInt32(dtUsers.Rows[i]["number"]);
                                    // Each user is sent with the door setting taken from
                                    // doorsInBio; the result is only logged, so failed sends do
                                    // not change the true returned below.
                                    bool sent = SetUserDevice(idDevices, numberCard, true, true, true,
                                        true, true, 0, Convert.ToInt32(dtUsers.Rows[i]["doorsInBio"]), true,
                                        true, true, true, true, true);

                                    AccessUtils.AccessUtils.Log.Info(string.Format("result of send user {0}: {1}", numberCard, sent));
                                }
                            }
                        }
                        else
                        {
                            AccessUtils.AccessUtils.Log.Error("Error delete userauthorize data");
                            return false;
                        }
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Error("Error delete user data");
                        return false;
                    }
                    
                    
                    // Reached only when both deletions succeeded, even if some of the user sends
                    // failed.
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
