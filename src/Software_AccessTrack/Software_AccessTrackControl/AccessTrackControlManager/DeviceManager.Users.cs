using System.Collections;
using DeviceConnections;

namespace AccessTrackControlManager
{
    public partial class DeviceManager
    {
        private AccessTrackControl _acTrack;
        private Hashtable _deviceList;

        /// <summary>Manager of the devices of acTrack</summary>
        public DeviceManager(AccessTrackControl acTrack)
        {
            _acTrack = acTrack;
            // This is the same Hashtable as Devs.AllDevices, so both see one set of connections.
            _deviceList = acTrack.Devs.AllDevices;
        }

        /// <summary>Write a user and its authorization to a connected InBio; the bools name user data that the database doesn't hold</summary>
        public bool SetUserDevice(string idDevice, int number, bool name, bool password, bool group, bool startTime, bool endTime,
            int privilege, int doors, bool fingerprints, bool face, bool palm, bool photo, bool verifyMode, bool holidays)
        {
            DeviceConnection device = (DeviceConnection)_deviceList[idDevice];
            if (device == null || !device.Connected)
            {
                return false;
            }
            string result;
            // CardNo is given the same number as Pin, and the authorization always uses time zone
            // 1. The authorization is written only if the user write succeeded.
            return device.InbioData(1, "user", string.Format("Pin={0}\tCardNo={0}\tSuperAuthorize={1}", number, privilege), "", "", out result)
                && device.InbioData(1, "userauthorize", string.Format("Pin={0}\tAuthorizeTimezoneId=1\tAuthorizeDoorId={1}", number, doors), "", "", out result);
        }
    }
}
