/*
 * Static helpers with no shared state, so each can be called alone and in any order. They pull
 * values out of server response text, read machine identifiers through DNS, ping and WMI, and
 * reshape strings: unicode escapes, width-limited truncation, placeholder replacement and
 * first-digit Chinese numerals. Others change file attributes, rename files or hand a URL to the
 * shell. The WMI readers catch every exception and return a fixed fallback, while the string, file
 * and network helpers let exceptions propagate to the caller.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Management;  
using System.ComponentModel;  
using System.IO;  
using System.Security.Principal;  
using System.Security.AccessControl;
using System.Security.Cryptography;  
using System.Linq;

namespace PDFConvert.Common
{
    public static class Utility
    {
        /// <summary>
        ///  将用于分割服务器返回的字符串
        /// </summary>
        /// <param name="sRemoteStr"></param>
        /// <param name="sStr"></param>
        /// <param name="sKeywordType"></param>
        /// <returns></returns>
        public static string remoteInfoSplit(string sRemoteStr, string sStr, string sKeywordType)
        {
            // iStr is the number of delimiter characters between the key and its value. String
            // trace: sRemoteStr {"code":"ok"}, sStr code, remainder code":"ok"}, skip 4+3=7, '}'
            // at 10 so length 3 gives ok", cut at the quote to ok. Number trace: {"n":5,"m":6}
            // with key n gives remainder n":5,"m":6}, skip 3, length 10-3=7 gives 5,"m":6, cut at
            // the comma to 5.
            int iStr = 0;
            if (sKeywordType == "string")
            {
                iStr = 3;
            }
            else
            {
                iStr = 2;
            }
            string infoRes = sRemoteStr.Substring(sRemoteStr.IndexOf(sStr));
            // Skips the key plus iStr delimiter characters (quote, colon, quote for strings;
            // quote, colon for others), and the length stops at the first '}' in the remainder.
            // Throws if sStr is absent, because IndexOf returns -1 and Substring rejects it.
            infoRes = infoRes.Substring(sStr.Length + iStr, infoRes.IndexOf('}') - (sStr.Length + iStr));
            int iIndex;
            // A string value ends at its closing quote and any other value at the next comma. With
            // no comma, as in {"n":5}, the whole remainder 5 is returned.
            if (sKeywordType == "string")
            {
                iIndex = infoRes.IndexOf('"');
            }
            else
            {
                iIndex = infoRes.IndexOf(',');
            }
            // A cut position of 0 is an empty value.
            if (iIndex >= 0)
            {
                infoRes = infoRes.Substring(0, iIndex);
            }
            return infoRes;
        }

        /// <summary>
        /// Sets the file attributes.
        /// </summary>
        /// <param name="aFilePath">A file path.</param>
        public static void SetFileAttributes(String aFilePath)
        {
            // The flags are tested through their text name. SetAttributes then replaces every flag
            // with Hidden alone, so flags such as ReadOnly or Archive are cleared whenever this
            // runs.
            if (System.IO.File.GetAttributes(aFilePath).ToString().IndexOf("Hidden") == -1)
            {
                System.IO.File.SetAttributes(aFilePath, System.IO.FileAttributes.Hidden);
            }
        }

        /// <summary>
        /// 获取MAC信息
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            IPHostEntry ipEntryObj = Dns.GetHostEntry(Dns.GetHostName());
            int i = 0;
            int upperBound = ipEntryObj.AddressList.GetUpperBound(0);
            string tempIpAddress = "";
            for (; i <= upperBound; i++)
            {
                tempIpAddress = ipEntryObj.AddressList[i].ToString();
                if (double.TryParse(tempIpAddress.Replace(".", ""), out _))
                {
                    break;
                }
            }

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            string destinationIp = tempIpAddress.Trim();
            Ping ping = new Ping();
            PingOptions pingOptions = new PingOptions();
            pingOptions.DontFragment = true;
            string data = "test data abcabc";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int timeout = 120;

            // Pings that address with a 120 ms timeout and fragmentation disabled. The reply
            // status only decides whether a MAC is looked up at all.
            PingReply pingReply = ping.Send(destinationIp, timeout, buffer, pingOptions);
            ping.Dispose();
            string macAddress = string.Empty;
            if (pingReply.Status == IPStatus.Success)
            {
                // Takes the first interface, in GetAllNetworkInterfaces order, whose physical
                // address text is non-empty. That is hex digits with no separators, and the choice
                // does not depend on which address was pinged. A failed ping returns an empty
                // string.
                foreach (NetworkInterface ni in networkInterfaces)
                {
                    if (macAddress == string.Empty)
                    {
                        macAddress = ni.GetPhysicalAddress().ToString();
                    }
                }
            }
            return macAddress;
        }
        /// <summary>
        /// Returns the ProcessorId of the last Win32_Processor instance enumerated, or an empty
        /// string if there are none. Any exception, including one from a null ProcessorId value,
        /// gives "unknown".
        /// </summary>
        public static string GetCpuSeries()
        {
            string cpuId = "";
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    cpuId = mo.Properties["ProcessorId"].Value.ToString();
                }
            }
            catch
            {
                return "unknown";
            }
            return cpuId;
        }

        /// <summary>
        /// 读取硬盘分区序列号
        /// </summary>
        /// <returns></returns>
        public static string GetDiskSerialNumber()
        {
            // Returns the trimmed SerialNumber of the first Win32_PhysicalMedia row only, or null
            // when the query yields no rows. An empty string comes back on any exception,
            // including a null SerialNumber.
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                string serialNumber = null;
                foreach (ManagementObject mo in query.Get())
                {
                    serialNumber = mo["SerialNumber"].ToString().Trim();
                    break;
                }
                return serialNumber;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 去掉\\uXXXX
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string DeUnicode(string s)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\\u([0-9a-fA-F]{4})", System.Text.RegularExpressions.RegexOptions.Compiled);
            System.Text.RegularExpressions.MatchEvaluator matchHandler = m =>
            {
                short s1;
                if (short.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out s1))
                {
                    return ((char)s1).ToString();
                }
                return m.Value;
            };
            return reg.Replace(s, matchHandler);
        }


       

        /// <summary>
        /// 由长文件名获取短文件名
        /// </summary>
        /// <param name="sLongFileName"></param>
        /// <returns></returns>
        public static string GetShortName(string sLongFileName)
        {
            // Uses a 259-character buffer. A return of 0 from GetShortPathName is treated as
            // failure and turned into a Win32Exception instead of returning an empty path.
            StringBuilder shortPath = new StringBuilder(259);
            if (WindowAPIHelper.GetShortPathName(sLongFileName, shortPath, shortPath.Capacity) == 0)
            {
                throw new Win32Exception();
            }
            return shortPath.ToString();
        }

        /// <summary>
        /// 获取一定长度的字符串，如果长度超过限定长度，在末尾加上..;按照规则，一个英文字母的宽度等于半个汉字的宽度
        /// </summary>
        /// <param name="stringToSub"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string GetFirstString(string stringToSub, int length)
        {
            // Width counts 2 for a CJK ideograph in U+4E00 to U+9FA5 or an uppercase letter, and 1
            // for everything else.
            Regex regex = new Regex(@"[\u4e00-\u9fa5]+", RegexOptions.Compiled);
            char[] stringChar = stringToSub.ToCharArray();
            StringBuilder sb = new StringBuilder();
            int nLength = 0;
            bool isCut = false;
            for (int i = 0; i < stringChar.Length; i++)
            {
                if (regex.IsMatch((stringChar[i]).ToString()))
                {
                    // Each character is appended before the limit is checked, so the one that
                    // crosses it is kept. Example: abcD with length 3 counts 1, 2, 3, then 5>3,
                    // giving abcD.. An empty input returns an empty string.
                    sb.Append(stringChar[i]);
                    nLength += 2;
                }
                else
                {
                    sb.Append(stringChar[i]);
                    if (Char.IsUpper(stringChar[i]))  //判断大写
                        nLength += 2;
                    else
                        nLength = nLength + 1;
                }
                if (nLength > length)
                {
                    isCut = true;
                    break;
                }
            }
            if (isCut)
            {
                return sb.ToString() + "..";
            }
            else
                return sb.ToString();
        }

        /// <summary>
        /// Gets the unix timestamp.
        /// </summary>
        /// <returns>The unix timestamp.</returns>
        public static string GetTimeStamp()
        {
            // Seconds since 1970-01-01 UTC. Convert.ToInt64 rounds to the nearest whole second
            // instead of truncating.
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }

        /// <summary>
        /// 修改文件名
        /// </summary>
        public  static void RenameFile(string olderName, string newName)
        {
            // Deletes the target first, copies with overwrite, then deletes the source. Because it
            // copies instead of moving, it also works across volumes. If the copy throws, the old
            // target is already deleted and the source remains.
            if (File.Exists(newName))
            {
                File.Delete(newName);
            }
            File.Copy(olderName, newName, true);
            if (File.Exists(olderName))
            {
                File.Delete(olderName);
            }
        }

        /// <summary>
        /// 字符串替换
        /// </summary>
        /// <param name="sOld">替换前的字符串</param>
        /// <param name="sRemove">替换内容</param>
        /// <param name="sReplace">替换内容</param>
        /// <returns></returns>
        public static string strReplace(string sOld, string sRemove, string[] sReplace)
        {
            // Replaces each occurrence of sRemove, left to right, with the next entry of sReplace.
            int curPos = 0;
            int iIndex = 0;
            int iRep = sReplace.Length;
            MatchCollection mc = Regex.Matches(sOld, "<" + sRemove + ">");
            string sRegex = @"(\" + sRemove + ")";
            // The count of matches for the escaped pattern must equal sReplace.Length. Otherwise
            // the input is returned unchanged and nothing is replaced.
            int iRegMatchCount = Regex.Matches(sOld, sRegex).Count;
            if (iRep != iRegMatchCount)
            {
                return sOld;
            }
            while (true)
            {
                int start = sOld.IndexOf(sRemove, curPos);
                if (start == -1)
                {
                    break;
                }
                iIndex++;
                // curPos is moved past the inserted text, so the next search starts after it.
                // Trace with a?b?, marker ?, values 1 and 2: first at 1 gives a1b? and curPos
                // 2-1+1=2. Next at 3 gives a1b2 and curPos 4, where the search ends.
                curPos = start + 1;
                sOld = sOld.Remove(start, sRemove.Length).Insert(start, sReplace[iIndex - 1]);
                curPos = curPos - sRemove.Length + sReplace[iIndex - 1].Length;
            }
            return sOld;
        }

        /// <summary>
        /// Visits the http address.
        /// </summary>
        public static void visitHttpAddress(string httpType)
        {
            // The default URL is handed to the shell, and "qq" switches to a protocol URL instead.
            string url = "https://www.pdfhelper.example/";
            bool isQQ = false;
            if (httpType == "qq")
            {
                url = "tencent://message/?uin=10000001";
                isQQ = true;
            }

            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
                // If the shell launch throws, for example when no handler is registered for the
                // scheme, it falls back to launching iexplore.exe. The qq case gets a web URL, and
                // exceptions from this fallback are not caught.
                if (isQQ)
                {
                    url = "http://wpa.qq.com/msgrd?uin=10000001";
                }
                System.Diagnostics.Process.Start("iexplore.exe", url);
            }
        }


        /// <summary>
        /// 获取电脑CPU核的数量
        /// </summary>
        /// <returns></returns>
        public static int GetCpuNumber()
        {
            // Both counts default to 1.
            int NumberOfCores = 1; //cpu核的数量
            int NumberOfLogicalProcessors = 1; //cpu逻辑数量
            try
            {
                
                ManagementObjectSearcher mcs = new ManagementObjectSearcher("Select NumberOfCores,NumberOfLogicalProcessors From Win32_processor");

                // With several processor rows the last row's values win, and this path returns
                // NumberOfCores. A null property makes ToString throw, which moves control to the
                // fallback below.
                foreach (ManagementObject mco in mcs.Get())
                {
                    if (mco["NumberOfCores"].ToString() != null)
                    {
                        int.TryParse(mco["NumberOfCores"].ToString(),out NumberOfCores);
                    }
                    if (mco["NumberOfLogicalProcessors"].ToString()!=null)
                    {
                        int.TryParse(mco["NumberOfLogicalProcessors"].ToString(),out NumberOfLogicalProcessors);
                    }
                }
            }
            catch
            {
                try
                {
                    ManagementPath mdPath = new ManagementPath("Win32_Processor");
                    ManagementClass mc = new ManagementClass(mdPath);

                    foreach (ManagementObject mo in mc.GetInstances())
                    {
                        PropertyDataCollection pdc = mo.Properties;
                        if (pdc["NumberOfCores"].Value != null)
                        {
                            int.TryParse(pdc["NumberOfCores"].Value.ToString(), out NumberOfCores);
                        }
                        if (pdc["NumberOfLogicalProcessors"].Value != null)
                        {
                            int.TryParse(pdc["NumberOfLogicalProcessors"].Value.ToString(), out NumberOfLogicalProcessors);
                        }
                        // The fallback keeps the larger of core and logical counts, so 4 cores and
                        // 8 logical processors return 8.
                        NumberOfCores = (NumberOfCores >= NumberOfLogicalProcessors ? NumberOfCores : NumberOfLogicalProcessors);
                    }
                    return NumberOfCores;
                }
                catch
                {
                    // Returns 2 when both WMI queries fail.
                    return 2;
                }
            }
            return NumberOfCores;
        }


        public static string NumberToChinese(int number)
        {
            string chinese = string.Empty;

            // Maps only the first character of the decimal text: 35 becomes 三 and 7 becomes 七.
            // Zero and negative numbers, whose text starts with "-", fall to 零.
            switch (number.ToString().Substring(0, 1))
            {
                case "1":
                    chinese = "一";
                    break;
                case "2":
                    chinese = "二";
                    break;
                case "3":
                    chinese = "三";
                    break;
                case "4":
                    chinese = "四";
                    break;
                case "5":
                    chinese = "五";
                    break;
                case "6":
                    chinese = "六";
                    break;
                case "7":
                    chinese = "七";
                    break;
                case "8":
                    chinese = "八";
                    break;
                case "9":
                    chinese = "九";
                    break;
                default:
                    chinese = "零";
                    break;

            }
            return chinese;
        }

    }


}
