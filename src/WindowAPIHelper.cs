/*
 * Declares the Win32 GetShortPathName function, which writes a path's short form into a
 * caller-sized buffer and returns the length.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace PDFConvert.Common
{
    /// <summary>
    /// Windows API 调用
    /// </summary>
    public static class WindowAPIHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] string path, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath, int shortPathLength);
    }
}
