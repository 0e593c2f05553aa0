/*
 * Writes log messages to one file per day under the local application data folder, in a subfolder
 * named by SystemInfos.Singleton.TempDirName. The public WriteLog builds the stamped line and the
 * file path. The private overload then creates the folder and appends the line while holding a
 * lock shared by every call.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using PDFConvert.Common.Models;

namespace PDFConvert.Common
{
    /// <summary>
    /// WriteLog appends a time-stamped line to a daily log file in the temp folder; WritePlayLog and
    /// LoadExceptLog write nothing and report success.
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian. StreamWriter writes its byte order mark only
        /// when it starts an empty file, and each character takes at least two bytes.
        /// </summary>
        private static Encoding encoding = Encoding.Unicode;
        /// <summary>
        /// Serializes writes from all threads in this process so lines are not interleaved; it does
        /// not coordinate with other processes writing the same file.
        /// </summary>
        private static object m_LockObject = new object();
        /// <summary>
        /// Evaluated once at type initialization, so SystemInfos.Singleton must be usable before
        /// LogHelper is first touched, or the type fails to initialize.
        /// </summary>
        private static string tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SystemInfos.Singleton.TempDirName);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WritePlayLog(string msg)
        {
            return;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool LoadExceptLog(object msg)
        {
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteLog(string msg, bool isload = false)
        {
            // Each line is prefixed with a "yyyy-MM-dd HH:mm:ss " timestamp and ends with
            // Environment.NewLine. The line goes to a file named yyyyMMdd.log for the current day
            // and is always appended.
            WriteLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + msg + Environment.NewLine, Path.Combine(tempPath, DateTime.Now.ToString("yyyyMMdd") + ".log"), true, encoding);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool WriteLog(string msg, string filePath, bool isAppend, Encoding encoding)
        {
            try
            {
                lock (m_LockObject)
                {
                    // CreateDirectory does nothing when the folder already exists, so calling it
                    // before every write raises no error.
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    using (var writer = new StreamWriter(filePath, isAppend, encoding))
                        writer.Write(msg);
                }
                return true;
            }
            catch
            {
                // Any failure, such as an unwritable folder or a locked file, is swallowed and
                // shows up only as the false return, which the public WriteLog discards.
                return false;
            }
        }
    }
}
