CREATE TABLE Devices (idDevices TEXT PRIMARY KEY, name TEXT, ip TEXT, port INTEGER, type TEXT, isAdms INTEGER DEFAULT 0, lastCommunication TEXT);
CREATE TABLE AccessZones (idAccessZones TEXT PRIMARY KEY, name TEXT, maxCapacity INTEGER);
CREATE TABLE AccessZonesDevices (idAccessZones TEXT, idDevices TEXT);
CREATE TABLE DevicesInbioAuthorizations (idDevicesInbioAuthorizations INTEGER PRIMARY KEY AUTOINCREMENT, idDevices TEXT, strData TEXT);
CREATE TABLE EmployeeMoviments (number INTEGER, idDevices TEXT, date TEXT, entry INTEGER);
CREATE TABLE VisitorMoviments (number INTEGER, idDevices TEXT, date TEXT, entry INTEGER);
CREATE TABLE TimeZonesEmployeesSchedules (number INTEGER, idDevices TEXT, doorsInBio INTEGER, startDate TEXT, endDate TEXT);
CREATE TABLE TimeZones (idTimeZones INTEGER PRIMARY KEY, startTime INTEGER, endTime INTEGER);
