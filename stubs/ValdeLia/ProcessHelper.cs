// Stand-in for the maker's helper library (ValdeLia.Helper.ProcessHelper): starts a program.
using System.Diagnostics;
using System.IO;

namespace ValdeLia.Helper
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Starts the program hidden, or returns null when it can't be started. A Windows program name
        /// ("x.exe") that isn't there is looked up on the PATH without its ".exe".
        /// </summary>
        public static Process Start(string fileName, string arguments)
        {
            if (!File.Exists(fileName) && fileName.EndsWith(".exe"))
                fileName = Path.GetFileNameWithoutExtension(fileName);
            try
            {
                return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true });
            }
            catch
            {
                return null;
            }
        }
    }
}
