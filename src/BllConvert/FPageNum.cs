/*
 * Parses, cleans, sorts, merges and checks page-range text such as "1-3,5;8", and counts pages in
 * document files. StrMergeNum runs the main chain: StrRemoveTrim normalises characters and
 * separators, PageSort orders entries with MyReverserClass, and StrPageMerge joins adjacent or
 * overlapping entries inside each semicolon group. Commas separate entries within a group and
 * semicolons separate groups. GetPage expands range text into a page list, NumberDeduction gives
 * the pages a list leaves out, and VerifyValidate checks typed numbers against a page count. The
 * only shared state is the fixed _strLan value, which StrRemoveTrim passes through unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace PDFConvert.Common.BllConvert
{
    public static class FPageNum
    {
        /// <summary>
        /// StrRemoveTrim returns input equal to this value as it is, before any cleaning.
        /// </summary>
        private static string _strLan = "zh-cn";

        /// <summary>
        /// Expands text such as "1-3,5" into 1,2,3,5, splitting on commas, semicolons and
        /// full-width commas. Order and duplicates are kept as written, so "1-3,2" gives 1,2,3,2. A
        /// bound that fails to parse counts as 0, and a lone entry that fails to parse is skipped.
        /// Any exception, such as from a null input or an entry of only "-", returns the pages
        /// gathered so far.
        /// </summary>
        public static List<int> GetPage(string pageRange)
        {
            var range = new List<int>();
            try
            {
                var ranges = pageRange.Split(new[] { ",", ";", "，" }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < ranges.Length; i++)
                {
                    if (ranges[i].Contains("-"))
                    {
                        // An entry like "-5" leaves one part, which is then both bounds, so it
                        // gives page 5.
                        var bounds = ranges[i].Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                        int.TryParse(bounds[0], out var begin);
                        int.TryParse(bounds[bounds.Length - 1], out var end);
                        // A reversed range is swapped, so "5-3" gives 3, 4, 5.
                        if (begin > end)
                        {
                            var tmp = begin;
                            begin = end;
                            end = tmp;
                        }
                        for (var j = begin; j <= end; j++)
                        {
                            range.Add(j);
                        }
                    }
                    else
                    {
                        if (int.TryParse(ranges[i].Trim(), out var num))
                        {
                            range.Add(num);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return range;
            }
            return range;
        }

        /// <summary>
        /// Gives the range label for a chunk of iIntervalNum pages that starts at iNum, capped at
        /// iCountNum. With 10 pages and a chunk of 3, start 7 gives "7-9", start 8 gives "8-10" and
        /// start 10 gives "10-10". An interval larger than the count gives an empty string, and an
        /// interval of 1 gives the lone page.
        /// </summary>
        public static string AnalyzeInterval(int iNum, int iCountNum, int iIntervalNum)
        {
            var strResult = string.Empty;
            if (iIntervalNum > iCountNum)
            {
                return strResult;
            }

            if (iIntervalNum == 1)
            {
                strResult = iNum.ToString();
                return strResult;
            }
            else
            {
                int iTmpEnd;
                if (iNum + iIntervalNum > iCountNum)
                {
                    iTmpEnd = iCountNum;
                }
                else
                {
                    iTmpEnd = iNum + iIntervalNum - 1;
                }

                if (iTmpEnd < iCountNum)
                {
                    strResult = iNum + "-" + (iNum + iIntervalNum - 1);
                }
                else
                {
                    strResult = iNum + "-" + iCountNum;
                }
            }

            return strResult;
        }

        /// <summary>
        /// Returns the page number as text when its parity matches oddEven (true for odd, false for
        /// even), and an empty string otherwise. A negative odd number has remainder -1 in C#, so
        /// it never counts as odd here.
        /// </summary>
        public static string AnalyzeOddEven(int iNum, bool oddEven)
        {
            var strResult = string.Empty;
            if (iNum % 2 == 1 & oddEven == true)
            {
                strResult = iNum.ToString();
            }
            else if (iNum % 2 == 0 && oddEven == false)
            {
                strResult = iNum.ToString();
            }

            return strResult;
        }
        
        /// <summary>
        /// Cleans and sorts the text through StrRemoveTrim, merges each semicolon group on its own
        /// with StrPageMerge, and joins the groups again. For example, "3，1-2, 5" becomes "1-2,3,5"
        /// and then "1-3,5". Passing semicolonUse false turns semicolons into commas first, so all
        /// entries merge as one group. A result of exactly "0" is returned as empty.
        /// </summary>
        public static string StrMergeNum(string strPages, bool semicolonUse = true)
        {
            if (string.IsNullOrEmpty(strPages))
                return "";
            var strRemoveTrim = StrRemoveTrim(Regex.Replace(strPages, "[/n/r]", ""), semicolonUse);
            var numArray = strRemoveTrim.Split(';');
            for (var i = 0; i < numArray.Length; i++)
                numArray[i] = StrPageMerge(numArray[i]);
            var strNew = string.Join(";", numArray);
            return strNew == "0" ? "" : strNew;
        }

        /// <summary>
        /// Merges a comma list in one pass. j holds the end of the previous entry, and when the
        /// next entry starts at or before j+1 the current tail is extended. This assumes the input
        /// is sorted by start page.
        /// </summary>
        private static string StrPageMerge(string mergeStr)
        {
            var strNew = string.Empty;
            int rangeEnd = 0, 
                rangeStart = 0, 
                j = 0;

            var tmps = mergeStr.Split(',');
            for (var i = 0; i < tmps.Length; i++)
            {
                // j keeps the end of the merged tail from the previous pass. It is not moved while
                // rangeEnd is 0, which is what an unparsed entry leaves.
                if (rangeEnd > 0)
                {
                    j = rangeEnd;
                }

                string strRangeNum;
                if (tmps[i].Contains("-"))
                {
                    // Only the first and last parts are read, so "2-4-6" is taken as 2 to 6. A
                    // part that fails to convert becomes 0.
                    var rangeBounds = tmps[i].Split('-');
                    try
                    {
                        rangeStart = Convert.ToInt32(rangeBounds[0]);
                    }
                    catch 
                    {
                        rangeStart = 0;
                    }
                    try
                    {
                        rangeEnd = Convert.ToInt32(rangeBounds[rangeBounds.Length - 1]);
                    }
                    catch 
                    {
                        rangeEnd = 0;
                    }

                    // A reversed or equal pair keeps only its end as text, so "5-5" gives "5".
                    // rangeStart still holds the written start for the merge below.
                    if (rangeStart < rangeEnd)
                    {
                        strRangeNum = rangeStart + "-" + rangeEnd;
                    }
                    else
                    {
                        strRangeNum = rangeEnd.ToString();
                    }
                }
                else
                {
                    try
                    {
                        rangeEnd = Convert.ToInt32(tmps[i]);
                        rangeStart = rangeEnd;
                    }
                    catch
                    {
                        rangeEnd = 0;
                        rangeStart = 0;
                    }
                    strRangeNum = rangeEnd.ToString();
                }

                if (i > 0)
                {
                    // An entry that starts inside the previous one is taken as starting at its
                    // end, and one wholly inside it keeps that end; for example "1-5,3-7" gives
                    // "1-7".
                    if (rangeStart < j)
                    {
                        rangeStart = j;
                        rangeEnd = Math.Max(rangeEnd, j);
                    }
                    // An entry that starts right after the tail extends it. One that starts
                    // further on is appended after a comma. One that starts at the tail end
                    // extends it only with a larger end, so a repeated page adds nothing.
                    if (j != rangeStart)
                    {
                        if (j == rangeStart - 1)
                        {
                            // Only the "-j" that ends the text is taken out; for example "1-3"
                            // followed by 4 gives "1-4".
                            strNew = Regex.Replace(strNew, "-" + j + "$", "") + "-" + rangeEnd;
                        }
                        else
                        {
                            strNew = strNew + "," + strRangeNum;
                        }
                    }
                    else
                    {
                        if (rangeEnd > rangeStart)
                        {
                            strNew = Regex.Replace(strNew, "-" + j + "$", "") + "-" + rangeEnd;
                        }
                    }
                }
                else
                {
                    strNew = strRangeNum;
                }
            }

            return strNew;
        }
        
        /// <summary>
        /// Normalises typed page text and then sorts it with PageSort. Full-width characters become
        /// half-width, whitespace goes, and runs of one repeated non-digit shrink to one.
        /// Full-width separators and the em dash are mapped, and anything but digits, commas,
        /// semicolons and hyphens is dropped. For example, "５,,3 - 1" becomes "5,3-1" and then
        /// sorts to "3-1,5". A null input throws in SbcToDbc.
        /// </summary>
        public static string StrRemoveTrim(string sOld, bool semicolonUse = true)
        {
            if (sOld == _strLan)
            {
                return sOld;
            }

            sOld = SbcToDbc(sOld);
            sOld = Regex.Replace(sOld, "\\s+", "");
            // Runs of the same non-digit collapse to one, so ",,," gives "," and "--" gives "-".
            // Mixed pairs such as ",;" stay, and the next lines fold them.
            sOld = Regex.Replace(sOld, "(\\D)(\\1*)", "$1");
            sOld = sOld.Replace("，", ",");
            sOld = sOld.Replace("；", ";");
            sOld = sOld.Replace(";,", ",");
            sOld = sOld.Replace(",;", ",");
            sOld = sOld.Replace("—", "-");
            sOld = Regex.Replace(sOld, "[^\\d,;-]*", "");
            if (!semicolonUse)
            {
                sOld = sOld.Replace(";", ",");
            }

            // A hyphen next to a comma joins its neighbours, so "1-,3" and "1,-3" both give "1-3".
            sOld = sOld.Replace("-,", "-");
            sOld = sOld.Replace(",-", "-");
            // Trims separators off both ends, so "-5," gives "5".
            sOld = sOld.Trim(';', ',', '-', '?', '*').Trim();
            var strNew = string.Empty;
            // Leading zeros are stripped from each entry, so "03,0" gives "3,", and an entry left
            // as a lone hyphen becomes "1-". The stripping runs only where a separator is present,
            // so a single entry such as "007" keeps its zeros.
            if (sOld.Contains(","))
            {
                var tmpString = sOld.Split(',');
                for (var i = 0; i < tmpString.Length; i++)
                {
                    strNew = strNew + "," + (tmpString[i].TrimStart('0') == "-" ? "1-" : tmpString[i].TrimStart('0'));
                }
                sOld = strNew.TrimStart(',');
            }

            // The semicolon pass strips zeros again per group, which reaches group starts that the
            // comma pass left inside an entry, as in "1,2;03".
            if (sOld.Contains(";"))
            {
                var tmpString = sOld.Split(';');
                strNew = string.Empty;
                for (var i = 0; i < tmpString.Length; i++)
                {
                    strNew = strNew + ";" + (tmpString[i].TrimStart('0') == "-" ? "1-" : tmpString[i].TrimStart('0'));
                }
                sOld = strNew.TrimStart(';');
            }

            return PageSort(sOld);
        }
        
        /// <summary>
        /// Cleans the text with StrRemoveTrim and accepts it only if something remains. Every
        /// remaining character must be a digit, hyphen or comma, or a semicolon when semicolonUse
        /// is set. Text that cleans to nothing, such as "abc", fails.
        /// </summary>
        public static bool VerifyNumber(string sOld, bool semicolonUse)
        {
            sOld = StrRemoveTrim(sOld, semicolonUse);
            if (string.IsNullOrEmpty(sOld))
            {
                return false;
            }
            if (semicolonUse)
            {
                sOld = Regex.Replace(sOld, "[0-9,;-]", "");
            }
            else
            {
                sOld = Regex.Replace(sOld, "[0-9,-]", "");
            }
            return sOld.Length <= 0;
        }

        /// <summary>
        /// Orders entries by their start page, so "3-5" sorts as 3, and groups by their first
        /// entry, so "3,5" sorts as 3. An entry that does not parse throws.
        /// </summary>
        public class MyReverserClass : IComparer
        {
            /// <summary>
            /// Ties return 0, and Array.Sort is not stable, so entries with the same start, such as
            /// "3" and "3-5", may come out in either order.
            /// </summary>
            int IComparer.Compare(object x, object y)
            {
                if (x.ToString().Contains("-") || x.ToString().Contains(","))
                {
                    x = x.ToString().Split('-', ',')[0];
                }
                if (y.ToString().Contains("-") || y.ToString().Contains(","))
                {
                    y = y.ToString().Split('-', ',')[0];
                }
                var xx = Convert.ToInt32(x);
                var yy = Convert.ToInt32(y);
                if (xx > yy)
                {
                    return 1;
                }
                if (xx < yy)
                {
                    return -1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns the pages from 1 to maxPageCount that a sorted, comma-separated list leaves out.
        /// Each entry is widened by one page on each side to mark the gap edges, overlapping or
        /// touching edges are cleared to 0, and the remaining edges are joined into ranges. For
        /// example, with 10 pages "3-5" gives "1-2,6-10" and "1-3,5" gives "4,6-10". It returns
        /// empty when strTips is non-empty and found in the text, when the text is blank, or when
        /// there is one page. An entry that is not a number throws.
        /// </summary>
        public static string NumberDeduction(string numberText, string strTips, int maxPageCount)
        {
            if (!string.IsNullOrEmpty(strTips)
                 && numberText.Contains(strTips)
                 || numberText.Trim().Length == 0
                 || maxPageCount == 1)
            {
                return string.Empty;
            }

            var strResult = string.Empty;
            var listArray = numberText.Split(',');

            var iPageNumbers = new int[listArray.GetUpperBound(0) + 1, 2];
            for (var i = 0; i <= listArray.GetUpperBound(0); i++)
            {
                var subarray = listArray[i].Split('-');
                if (subarray.GetUpperBound(0) == 0)
                {
                    iPageNumbers[i, 0] = Convert.ToInt32(subarray[0]) - 1;
                    iPageNumbers[i, 1] = Convert.ToInt32(subarray[0]) + 1;
                    //设置起始页码扣除区域
                }
                else
                {
                    iPageNumbers[i, 0] = Convert.ToInt32(subarray[0]) - 1;
                    iPageNumbers[i, 1] = Convert.ToInt32(subarray[1]) + 1;
                }
            }


            // A next lower edge below the previous upper edge means the entries overlap or touch,
            // leaving no page between them, so both edges are cleared. An equal edge means exactly
            // one page lies between them, so only the lower edge is cleared and that page is
            // written once, by the upper edge.
            for (var j = 0; j < iPageNumbers.GetUpperBound(0); j++)
            {
                //区域间无间隔排除
                try
                {
                    if (iPageNumbers[j + 1, 0] < iPageNumbers[j, 1])
                    {
                        iPageNumbers[j, 1] = 0;
                        iPageNumbers[j + 1, 0] = 0;
                    }

                    //区域间无间隔排除
                    if (iPageNumbers[j + 1, 0] == iPageNumbers[j, 1])
                    {
                        iPageNumbers[j + 1, 0] = 0;
                    }
                }
                catch 
                {
                }
            }

            for (var i = 0; i <= iPageNumbers.GetUpperBound(0); i++)
            {
                // Lower edges are written after "-" and upper edges after ",". An upper edge
                // beyond maxPageCount is dropped. The first range gets a "1-" prefix when it
                // starts after page 1, and the last gets "-maxPageCount" when pages remain. The
                // doubled hyphens this can leave, as in "1--2", are folded below.
                if (iPageNumbers[i, 0] != 0)
                {
                    strResult = strResult + "-" + iPageNumbers[i, 0];
                }

                if ((iPageNumbers[i, 1] != 0) && (iPageNumbers[i, 1] <= maxPageCount))
                {
                    strResult = strResult + "," + iPageNumbers[i, 1];
                }

                if (i == 0 && iPageNumbers[0, 0] > 1)
                {
                    strResult = "1-" + strResult;
                }

                if (i == iPageNumbers.GetUpperBound(0) && iPageNumbers[i, 1] < maxPageCount)
                {
                    strResult = strResult + "-" + maxPageCount;
                }
            }

            while (strResult.Contains("--"))
            {
                strResult = strResult.Replace("--", "-");
            }

            // Trims leftover separators, such as the leading comma left when page 1 is in the
            // list.
            strResult = strResult.Trim(new char[] { ';', '；', ',', '，', '-', '?', '*' }).Trim();
            Console.Write(strResult);
            return strResult;
        }

        /// <summary>
        /// Opens the file for reading and counts its units through the Aspose library for its
        /// extension: pages for .pdf, .caj, .doc and .docx, slides for .ppt and .pptx, and
        /// worksheets for .xls and .xlsx. The extension check ignores case. It returns -2 when the
        /// file cannot be opened, -1 when loading or counting throws, and 1 for any other
        /// extension.
        /// </summary>
        public static int GetFilePageCount(string filePath)
        {
            var count = 1;
            FileStream fileStream;
            try
            {
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            }
            catch 
            {
                return -2;
            }

            try
            {
                var ext = Path.GetExtension(filePath).ToLower();
                if (ext == ".pdf" || ext == ".caj")
                {
                    // CAJ files go through the PDF reader as well, opened with an empty password.
                    var pdfdoc = new Aspose.Pdf.Document(fileStream, "");
                    count = pdfdoc.Pages.Count;
                }
                else if (ext == ".doc" || ext == ".docx")
                {
                    var wordDoc = new Aspose.Words.Document(fileStream);
                    count = wordDoc.PageCount;
                }
                else if (ext == ".ppt" || ext == ".pptx")
                {
                    var pptDoc = new Aspose.Slides.Presentation(fileStream);
                    count = pptDoc.Slides.Count;
                }
                else if (ext == ".xls" || ext == ".xlsx")
                {
                    var excelDoc = new Aspose.Cells.Workbook(fileStream);
                    count = excelDoc.Worksheets.Count;
                }
            }
            catch
            {
                count = -1;
            }
            // The stream is closed on both the success path and the -1 path.
            fileStream.Close();
            return count;
        }

        /// <summary>
        /// Maps full-width characters to half-width. The ideographic space U+3000 becomes a plain
        /// space, and U+FF01 to U+FF5E move down by 0xFEE0 to U+0021 to U+007E, so '５' becomes '5'
        /// and '，' becomes ','. Other characters, the em dash included, pass through unchanged.
        /// </summary>
        public static string SbcToDbc(string input) //全角转半角
        {
            var c = input.ToCharArray();
            for (var i = 0; i < c.Length; i++)
            {
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }

        /// <summary>
        /// 检查是否超范围
        /// </summary>
        /// <param name="accessibleName"></param>
        /// <param name="enterNumber"></param>
        /// <param name="pageCount"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool VerifyValidate(string accessibleName, string enterNumber, int pageCount, ref string err)
        {
            // Every run of digits counts as a number, whatever separates them. The text fails when
            // it has no digits, when a number is smaller than the one before it, or when any
            // number exceeds pageCount or 32768. On failure err gets the message with
            // accessibleName on a new line. The order check returns at once, so it wins over the
            // range report. err is left as it is on success.
            var matches = Regex.Matches(enterNumber, @"(\d+)");
            var outPager = string.Empty;
            var iNO = 0;
            if (matches.Count <= 0)
            {
                err = "所输入的数字" + enterNumber + "大于99999,目前不支持这么大的数字" + Environment.NewLine + accessibleName;
                return false;
            }

            for (var i = 0; i < matches.Count; i++)
            {
                try
                {
                    iNO = Convert.ToInt32(matches[i].Value);
                }
                catch 
                {
                    // A number too large for int counts as int.MaxValue here, so it is reported as
                    // out of range.
                    iNO = int.MaxValue;
                }
                // Out-of-range numbers are gathered so that one message lists them all; with 10
                // pages, "3,12,15" reports "12, 15".
                if (iNO > pageCount || iNO > 32768)
                {
                    outPager = outPager + ", " + iNO;
                }

                if (i + 1 < matches.Count)
                {
                    try
                    {
                        // A pair that fails to convert skips the order check for that pair.
                        if (Convert.ToInt32(matches[i + 1].Value) < Convert.ToInt32(matches[i].Value))
                        {
                            err = "所输入的数字必须是从小到大排列的，请重新输入！" + Environment.NewLine + accessibleName;
                            return false;
                        }
                    }
                    catch 
                    {
                    }
                }
            }

            if (outPager != string.Empty)
            {
                // Removes the leading ", " that the first gathered number brings.
                outPager = outPager.Trim(',').Trim();
                err = string.Format("输入的页码{0}已经超过可以转换的最大页数{1},请检查输入的页码范围", outPager, pageCount) + Environment.NewLine + accessibleName;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sorts the entries within each semicolon group by start page, then sorts the groups by
        /// their first entry, so "7;5,1" becomes "1,5;7". Text without any separator is returned
        /// untouched.
        /// </summary>
        private static string PageSort(string pageRange)
        {
            if (pageRange.Contains(",") || pageRange.Contains(";"))
            {
                IComparer comparer = new MyReverserClass();
                // Entries left empty by the cleaning, such as a stray letter or a lone zero, are
                // dropped here, as the comparer cannot order them.
                var array = pageRange.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < array.Length; i++)
                {
                    var entries = array[i].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // This sort is not wrapped, so an entry whose start cannot be converted, such
                    // as one beginning with "-", makes the method throw. A failure while sorting
                    // whole groups below is swallowed, and the groups are joined as they stand.
                    Array.Sort(entries, comparer);
                    array[i] = string.Join(",", entries);
                }

                try
                {
                    Array.Sort(array, comparer);
                }
                catch 
                {
                }

                return string.Join(";", array);

            }

            return pageRange;
        }

    }
}
