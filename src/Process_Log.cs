/*
 * Appends a line per call, with millisecond time, bracketed level and text, to the day's file in
 * Log under the base directory.
 */
using System;
using System.IO;

namespace TalveRel
{
    /// <summary>
    /// Appends lines to Log/yyyyMMdd.log beside the program.
    /// </summary>
    public class Process_Log
    {
        public void write_file_string(int level, string text)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            Directory.CreateDirectory(folder);
            // Read once, so the file name and the timestamp agree across midnight.
            DateTime now = DateTime.Now;
            File.AppendAllText(Path.Combine(folder, now.ToString("yyyyMMdd") + ".log"), now.ToString("HH:mm:ss.fff") + " [" + level + "] " + text + Environment.NewLine);
        }
    }
}
