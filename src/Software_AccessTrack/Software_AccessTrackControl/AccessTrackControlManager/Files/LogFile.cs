using System.IO;

namespace AccessTrackControlManager
{
    /// <summary>
    /// Class to manage the LogFile
    /// </summary>
    public class LogFile
    {
        /// <summary>
        /// Path of log file to write
        /// </summary>
        public static string PathWriteLog;
        /// <summary>
        /// Append a line to the log file
        /// </summary>
        /// <param name="contents">Text to write</param>
        public static void AddToFile(string contents)
        {
            // A null or empty path means logging is off; the text is silently dropped.
            if (PathWriteLog != ""&&PathWriteLog!=null)
            {
                FileStream streamIn = new FileStream(PathWriteLog, FileMode.OpenOrCreate, FileAccess.Write);
                StreamWriter sw = new StreamWriter(streamIn);
                // OpenOrCreate starts at offset zero; this seek makes the write append instead of
                // overwriting existing lines.
                sw.BaseStream.Seek(0, SeekOrigin.End);
                sw.WriteLine(contents);
                sw.Flush();
                sw.Close();
            }
        }
    }
}
