/*
 * Holds INI read and write helpers and two static path fields. The read methods and get_app_dic
 * return null, and the write methods return true without touching any file, so a true result does
 * not show that anything was stored. tempPath joins the local application data folder with a fixed
 * subfolder name.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace PDFConvert.Common
{
    public static class InIFileHelper
    {
        private static string m_ConfigPath = "Software\\RenRenDocView";
        /// <summary>
        /// 临时文件目录
        /// </summary>
        public static string tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZallaraData");
        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string IniReadValue(string section, string key, string iniPath, string def = "", string encodingName = "utf-8", int size = 1024)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IniWriteValue(string section, string key, string value, string iniPath, string encodingName = "utf-8")
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool write_ini(string node_name, string str, string section_name = "App")
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string read_ini(string node_name, string section_name = "App")
        {
            return null;
        }




        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string get_app_dic()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] getBytes(string s, string encodingName)
        {
            return null;
        }
    }
}
