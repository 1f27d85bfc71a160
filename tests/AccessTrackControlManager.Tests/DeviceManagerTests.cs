using System;
using System.IO;
using AccessLogic;
using DeviceConnections;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    // One class: the tests share DataBase.ConnectionString and the working folder, so they run one at a time.
    public class DeviceManagerTests
    {
        private const string Controller = "inbio-127.0.0.1-4370.txt";
        /// <summary>
        /// A userauthorize row as SetUserDevice writes it, with the table name in front.
        /// </summary>
        private const string Authorize = "userauthorize\tPin={0}\tAuthorizeTimezoneId=1\tAuthorizeDoorId={1}";

        public DeviceManagerTests()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // Controller files are resolved against the working folder, so each test gets its own.
            Directory.SetCurrentDirectory(folder);
            DataBase.ConnectionString = "Data Source=" + Path.Combine(folder, "test.db");
            DataBase.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            // Device 1 is on 4370, device 2 on 4371, and device 3 on 4372 with isAdms 1. Only
            // device 1's file is created here, so the others connect only if a test writes their
            // file before building AccessTrackControl.
            DataBase.Execute("INSERT INTO Devices (idDevices, name, ip, port, type, isAdms) VALUES ('1', 'Door', '127.0.0.1', 4370, 'INBIO', 0), "
                + "('2', 'Gate', '127.0.0.1', 4371, 'INBIO_KEY', 0), ('3', 'Adms', '127.0.0.1', 4372, 'INBIO', 1)");
            File.WriteAllText(Controller, "");
        }

        private static int Count(string query)
        {
            return DataBase.GetDataTable(query).Rows.Count;
        }

        [Fact]
        public void CheckAccessZoneCapacityTakesOffAuthorizationsWhileFullAndGivesThemBack()
        {
            // Zone Z holds devices 1 and 2. Employee 5 entered on device 1 and visitor 6 on device
            // 2, so LastEntries finds two numbers inside.
            DataBase.Execute("INSERT INTO AccessZones VALUES ('Z', 'Hall', 2); INSERT INTO AccessZonesDevices VALUES ('Z', '1'), ('Z', '2'); "
                + "INSERT INTO EmployeeMoviments VALUES (5, '1', '2026-12-11 08:00', 1); INSERT INTO VisitorMoviments VALUES (6, '2', '2026-12-11 08:00', 1)");
            // Device 1 authorizes pins 5 and 6 on door 1 and pin 7 on door 3. Device 2 authorizes
            // pin 7 on door 1.
            File.WriteAllLines(Controller, new[] { string.Format(Authorize, 5, 1), string.Format(Authorize, 6, 1), string.Format(Authorize, 7, 3) });
            File.WriteAllText("inbio-127.0.0.1-4371.txt", string.Format(Authorize, 7, 1));
            DeviceManager manager = new DeviceManager(new AccessTrackControl());

            manager.CheckAccessZoneCapacity("2", "");
            // Pin 7, which is not inside, is expected to lose its authorizations on both devices,
            // while pins 5 and 6 keep theirs. The two removed rows are kept in
            // DevicesInbioAuthorizations.
            Assert.Equal(new[] { string.Format(Authorize, 5, 1), string.Format(Authorize, 6, 1) }, File.ReadAllLines(Controller));
            Assert.Empty(File.ReadAllLines("inbio-127.0.0.1-4371.txt"));
            Assert.Equal(2, Count("SELECT * FROM DevicesInbioAuthorizations"));

            // This exit is employee 5's latest movement on the zone's devices, so LastEntries now
            // finds only visitor 6. Pin 7's kept authorizations are then expected back on their
            // devices and gone from the table.
            DataBase.Execute("INSERT INTO EmployeeMoviments VALUES (5, '2', '2026-12-11 09:00', 0)");
            manager.CheckAccessZoneCapacity("1", "Z");
            Assert.Contains(string.Format(Authorize, 7, 3), File.ReadAllLines(Controller));
            Assert.Equal(new[] { string.Format(Authorize, 7, 1) }, File.ReadAllLines("inbio-127.0.0.1-4371.txt"));
            Assert.Equal(0, Count("SELECT * FROM DevicesInbioAuthorizations"));
        }

        [Fact]
        public void RestartDeviceAnswersOnlyForAConnectedController()
        {
            DeviceManager manager = new DeviceManager(new AccessTrackControl());

            // Device 1's file exists. Device 2 never connected because it has no file, and id 9
            // isn't loaded at all.
            Assert.True(manager.RestartDevice("1"));
            Assert.False(manager.RestartDevice("2"));
            Assert.False(manager.RestartDevice("9"));
        }

        [Fact]
        public void CheckDevicesUpdatesTheControllersThatAnswer()
        {
            File.WriteAllText("inbio-127.0.0.1-4371.txt", "");
            File.WriteAllText("inbio-127.0.0.1-4372.txt", "");
            AccessTrackControl control = new AccessTrackControl();
            DeviceManager manager = new DeviceManager(control);
            // Deleted after loading, so device 2 was connected at load but stops answering at the
            // check.
            File.Delete("inbio-127.0.0.1-4371.txt");

            manager.CheckDevices();
            // Only device 1 is expected to be stamped. Device 2 fails the check and is marked
            // disconnected, and device 3, which answers and has isAdms 1, is left unstamped.
            Assert.Equal(1, Count("SELECT * FROM Devices WHERE lastCommunication IS NOT NULL AND idDevices = '1'"));
            Assert.Equal(1, Count("SELECT * FROM Devices WHERE lastCommunication IS NOT NULL"));
            Assert.False(((DeviceConnection)control.Devs.AllDevices["2"]).Connected);

            manager.UpdateDeviceLastCommunication("3");
            Assert.Equal(2, Count("SELECT * FROM Devices WHERE lastCommunication IS NOT NULL"));
        }

        [Fact]
        public void SendInbioInformationWritesTheTimeZones()
        {
            // Start 800 goes into the high 16 bits and end 1800 into the low ones: 800 << 16 =
            // 52428800, plus 1800 gives 52430600, written for every weekday.
            DataBase.Execute("INSERT INTO TimeZones VALUES (1, 800, 1800)");

            Assert.True(new DeviceManager(new AccessTrackControl()).SendInbioInformation("1"));
            Assert.Equal(new[] { string.Format("timezone\tTimezoneId=1\tSunTime1={0}\tMonTime1={0}\tTueTime1={0}\tWedTime1={0}\tThuTime1={0}\tFriTime1={0}\tSatTime1={0}", (800 << 16) + 1800) },
                File.ReadAllLines(Controller));
        }

        [Fact]
        public void ClearAllDataEmptiesTheController()
        {
            // DeleteDeviceData with an empty filter matches every row of its table, so the three
            // deletes empty the file.
            File.WriteAllLines(Controller, new[] { "user\tPin=1", "userauthorize\tPin=1", "timezone\tTimezoneId=1" });

            Assert.True(new DeviceManager(new AccessTrackControl()).ClearAllData("1"));
            Assert.Empty(File.ReadAllLines(Controller));
        }

        [Fact]
        public void DeleteAndSyncUsersLeavesTheUsersScheduledToday()
        {
            File.WriteAllLines(Controller, new[] { "user\tPin=1\tCardNo=1\tSuperAuthorize=0", string.Format(Authorize, 1, 1) });
            // Only pin 7, with doors 15 on device 1, covers today. Pin 8 ended yesterday, pin 10
            // starts tomorrow, and pin 9 is on device 2.
            DataBase.Execute("INSERT INTO TimeZonesEmployeesSchedules VALUES (7, '1', 15, date('now', 'localtime', '-1 day'), date('now', 'localtime', '+1 day')), "
                + "(8, '1', 3, date('now', 'localtime', '-2 day'), date('now', 'localtime', '-1 day')), (10, '1', 3, date('now', 'localtime', '+1 day'), date('now', 'localtime', '+2 day')), (9, '2', 3, date('now', 'localtime'), date('now', 'localtime'))");

            Assert.True(new DeviceManager(new AccessTrackControl()).DeleteAndSyncUsers("1"));
            // Pin 1 is gone, and pin 7 is written as a user row and then an authorization row, in
            // the format SetUserDevice uses.
            Assert.Equal(new[] { "user\tPin=7\tCardNo=7\tSuperAuthorize=0", string.Format(Authorize, 7, 15) }, File.ReadAllLines(Controller));
        }

        [Fact]
        public void JobsAnswerFalseWhenTheControllerStopsAnswering()
        {
            DeviceManager manager = new DeviceManager(new AccessTrackControl());
            // The device stays marked connected, but every SDK call now returns a negative result,
            // so both jobs answer False.
            File.Delete(Controller);

            Assert.False(manager.DeleteAndSyncUsers("1"));
            Assert.False(manager.ClearAllData("1"));
        }

        [Fact]
        public void LogFileAppendsLinesOnlyWithAPath()
        {
            // An empty path writes nothing. With a path, each call appends one line.
            LogFile.PathWriteLog = "";
            LogFile.AddToFile("nothing");
            LogFile.PathWriteLog = "log.txt";
            LogFile.AddToFile("first");
            LogFile.AddToFile("second");

            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines("log.txt"));
        }

        [Fact]
        public void CommandLinesReachTheirJobs()
        {
            AccessTrackControl control = new AccessTrackControl();

            Assert.Equal("True", control.Execute("RestartDevice;1"));
            Assert.Equal("Unknown command", control.Execute("Reboot;1"));
            // Without an argument args[1] is out of range, so Execute answers with the exception's
            // message instead of throwing.
            Assert.Equal(new IndexOutOfRangeException().Message, control.Execute("RestartDevice"));
        }
    }
}
