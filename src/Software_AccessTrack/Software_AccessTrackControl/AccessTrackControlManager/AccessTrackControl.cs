/*
 * Hosts the service. Main sets up the log and the database connection string, then builds the
 * control, which loads and connects every device and gives them to a DeviceManager. It then serves
 * one command for each TCP connection on the loopback port. A client sends one line, gets one
 * answer line back, and is closed. Clients are served one after another on this single thread.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DeviceConnections;

namespace AccessTrackControlManager
{
    /// <summary>The AccessTrack control service: runs DeviceManager's jobs on the TCP port</summary>
    public class AccessTrackControl
    {
        /// <summary>Devices loaded from the database and connected</summary>
        public Devices Devs;
        private DeviceManager _deviceManager;

        /// <summary>Load and connect the devices</summary>
        public AccessTrackControl()
        {
            // Devs must exist first, because the DeviceManager constructor reads Devs.AllDevices.
            Devs = new Devices();
            _deviceManager = new DeviceManager(this);
        }

        static void Main()
        {
            log4net.Config.BasicConfigurator.Configure();
            // Set before the control is built, because loading the devices queries the database.
            AccessLogic.DataBase.ConnectionString = ConfigurationManager.ConnectionStrings["AccessTrack"].ConnectionString;
            AccessTrackControl control = new AccessTrackControl();
            TcpListener listener = new TcpListener(IPAddress.Loopback, Properties.Settings.Default.portTCP);
            listener.Start();
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    StreamWriter writer = new StreamWriter(client.GetStream());
                    // The answer is flushed before the client is disposed, so it doesn't stay in
                    // the writer's buffer.
                    writer.WriteLine(control.Execute(new StreamReader(client.GetStream()).ReadLine()));
                    writer.Flush();
                }
            }
        }

        /// <summary>Run a command line, the command and its arguments separated by ';', and return its answer</summary>
        public string Execute(string line)
        {
            try
            {
                // For example, "CheckAccessZoneCapacity;2;Z" splits into three args. A missing
                // argument throws IndexOutOfRangeException, and a null line throws on Split. Both
                // are caught below.
                string[] args = line.Split(';');
                switch (args[0])
                {
                    case "RestartDevice":
                        // Jobs with a result answer "True" or "False", and the void jobs answer
                        // "OK".
                        return _deviceManager.RestartDevice(args[1]).ToString();
                    case "SendInbioInformation":
                        return _deviceManager.SendInbioInformation(args[1]).ToString();
                    case "ClearAllData":
                        return _deviceManager.ClearAllData(args[1]).ToString();
                    case "DeleteAndSyncUsers":
                        return _deviceManager.DeleteAndSyncUsers(args[1]).ToString();
                    case "CheckAccessZoneCapacity":
                        _deviceManager.CheckAccessZoneCapacity(args[1], args[2]);
                        return "OK";
                    case "UpdateDeviceLastCommunication":
                        _deviceManager.UpdateDeviceLastCommunication(args[1]);
                        return "OK";
                    case "CheckDevices":
                        _deviceManager.CheckDevices();
                        return "OK";
                    default:
                        return "Unknown command";
                }
            }
            catch (Exception ex)
            {
                AccessUtils.AccessUtils.Log.Error(string.Format("command {0} failed", line), ex);
                // The exception's message becomes the answer, so a failed command doesn't stop the
                // accept loop.
                return ex.Message;
            }
        }
    }
}
