// Stand-in for the maker's helper library (ValdeLia.Utility.General): unique paths and folders,
// time-stamped temp paths, conversions, item copies and random strings, in plain .NET.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace ValdeLia.Utility.General
{
    public static class GeneralUtility
    {
        private static readonly Random random = new Random();
        private const string Letters = "abcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// folder + fileName + suffix + ext, or with "(n)" before ext from index on when that exists.
        /// </summary>
        public static string GetUniquePath(this string folder, string fileName, string ext, string suffix = "", int index = 1, bool isCreateFolder = true)
        {
            folder = folder.TrimEnd('\\', '/');
            if (isCreateFolder && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName + suffix + ext);
            while (File.Exists(path) || Directory.Exists(path))
                path = Path.Combine(folder, $"{fileName}{suffix}({index++}){ext}");
            return path;
        }

        /// <summary>A folder under parent named name + suffix, numbered from index when taken; it is created.</summary>
        public static string GetUniqueFolderPath(string parent, string name, string suffix = "", int index = 1)
        {
            string path = GetUniquePath(parent, name + suffix, "", "", index);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>A new path named by the current time (and random letters) with ext, in folder or the temp folder.</summary>
        public static string GetFilePathOfTimeStamp(string ext, string folder = null, int randomLength = 6, bool isCreateFolder = false)
        {
            folder = string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
            if (isCreateFolder && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            string path;
            do
                path = Path.Combine(folder, GetTimeStamp() + "_" + GetRandomString(Math.Min(randomLength, 16)) + ext);
            while (File.Exists(path) || Directory.Exists(path));
            return path;
        }

        public static string GetTimeStamp()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }

        public static string GetRandomString(int length)
        {
            var sb = new StringBuilder(length);
            lock (random)
                for (int i = 0; i < length; i++)
                    sb.Append(Letters[random.Next(Letters.Length)]);
            return sb.ToString();
        }

        public static double ToDouble(object value, int digits = 2)
        {
            double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out double result);
            return Math.Round(result, digits);
        }

        public static int ToInt(object value)
        {
            int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out int result);
            return result;
        }

        /// <summary>A member-wise copy of the object.</summary>
        public static T Copy<T>(T source) where T : class
        {
            var clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return (T)clone.Invoke(source, null);
        }

        public static string PathAddQuotes(this string path)
        {
            return "\"" + path + "\"";
        }
    }
}
