// Stand-in for the ZKTeco InBio controller and its PullSDK (plcommpro.dll), which can't be had here.
// The controller at ipaddress and port is the file inbio-IP-PORT.txt in the working folder: it answers
// while the file exists and keeps its tables there, a row a line: the table, then Name=Value fields, tab-separated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>Stand-in for the InBio PullSDK</summary>
public static class PullSDK
{
    private static readonly List<string> _files = new List<string>();

    /// <summary>Connect to a controller; IntPtr.Zero when it doesn't answer</summary>
    public static IntPtr Connect(string parameters)
    {
        Dictionary<string, string> values = parameters.Split(',').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
        string file = Path.GetFullPath(string.Format("inbio-{0}-{1}.txt", values["ipaddress"], values["port"]));
        if (!File.Exists(file))
        {
            return IntPtr.Zero;
        }
        _files.Add(file);
        return new IntPtr(_files.Count);
    }

    /// <summary>Run an operation on the controller</summary>
    public static int ControlDevice(IntPtr handle, int operationId, int param1, int param2, int param3, int param4, string options)
    {
        // This stub ignores operationId and the parameters and acts on nothing. It returns 0 while
        // the file exists, whereas PullSDK's ControlDevice carries the operation out on the
        // controller.
        return Rows(handle) == null ? -1 : 0;
    }

    /// <summary>Write records, each replacing the table's row of the same first field</summary>
    public static int SetDeviceData(IntPtr handle, string table, string data, string options)
    {
        List<string> rows = Rows(handle);
        if (rows == null)
        {
            return -1;
        }
        foreach (string record in data.Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
        {
            string key = string.Format("{0}\t{1}\t", table, record.Split('\t')[0]);
            rows.RemoveAll(r => (r + "\t").StartsWith(key));
            rows.Add(table + "\t" + record);
        }
        File.WriteAllLines(_files[(int)handle - 1], rows);
        return 0;
    }

    /// <summary>Read the fields (comma-separated, or "*") of the table's rows matching the filter</summary>
    public static int GetDeviceData(IntPtr handle, ref byte buffer, int bufferSize, string table, string fieldNames, string filter, string options)
    {
        List<string> rows = Rows(handle);
        if (rows == null)
        {
            return -1;
        }
        List<string[]> found = rows.Where(r => Matches(r, table, filter)).Select(r => r.Split('\t').Skip(1).ToArray()).ToList();
        if (found.Count == 0)
        {
            return 0;
        }
        string[] names = fieldNames == "*" ? found[0].Select(f => f.Split('=')[0]).ToArray() : fieldNames.Split(',');
        StringBuilder text = new StringBuilder(string.Join(",", names) + "\r\n");
        foreach (string[] row in found)
        {
            text.Append(string.Join(",", names.Select(n => row.Where(f => f.StartsWith(n + "=")).Select(f => f.Substring(n.Length + 1)).FirstOrDefault())) + "\r\n");
        }
        Encoding.ASCII.GetBytes(text.ToString(), MemoryMarshal.CreateSpan(ref buffer, bufferSize));
        return found.Count;
    }

    /// <summary>Delete the table's rows matching the filter; "" deletes them all</summary>
    public static int DeleteDeviceData(IntPtr handle, string table, string data, string options)
    {
        List<string> rows = Rows(handle);
        if (rows == null)
        {
            return -1;
        }
        rows.RemoveAll(r => Matches(r, table, data));
        File.WriteAllLines(_files[(int)handle - 1], rows);
        return 0;
    }

    private static List<string> Rows(IntPtr handle)
    {
        string file = _files[(int)handle - 1];
        return File.Exists(file) ? File.ReadAllLines(file).ToList() : null;
    }

    private static bool Matches(string row, string table, string filter)
    {
        string[] fields = row.Split('\t');
        return fields[0] == table && filter.Split('\t', StringSplitOptions.RemoveEmptyEntries).All(f => fields.Contains(f));
    }
}
