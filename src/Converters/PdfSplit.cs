/*
 * Splits a PDF into several PDFs inside a new output folder, either in fixed-size chunks of pages
 * or by a custom list of ranges taken from the item's saved page-range text. Each chunk's pages
 * are copied into a new document, stamped and saved under the source name plus its page span. The
 * item's result path ends as the last chunk's file when that chunk reaches the final page, and
 * otherwise as the folder. Stop or delete ends the split early.
 */
using Aspose.Pdf;
using ValdeLia.Utility.General;
using PDFConvert.Common.BllConvert;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.IO;
using System.Linq;

namespace PDFConvert.Common.Converters
{
    public class PdfSplit : PDFBase
    {
        protected override void Convert(ItemInfomation itemInfo)
        {
            var document = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password);
            Init(itemInfo, document);


            // The result path becomes a new folder named after the source under the chosen output
            // path; SplitPage later switches it between that folder and a file.
            itemInfo.FileConvertPath = GeneralUtility.GetUniqueFolderPath(itemInfo.FileConvertPath, Path.GetFileNameWithoutExtension(itemInfo.SourceFilePath));


            if (!Directory.Exists(itemInfo.FileConvertPath))
            {
                Directory.CreateDirectory(itemInfo.FileConvertPath);
            }

            // The trimmed range text is a chunk size in by-page mode and a comma-separated list of
            // ranges in custom mode.
            var rang = FPageNum.StrRemoveTrim(itemInfo.PageRangeSave);

            if (itemInfo.Pattern == ConvertPattern.PdfSplitByPage)
            {
                ConvertByPage(document, itemInfo, rang);
            }
            else
            {
                ConvertByCustom(document, itemInfo, rang);
            }

            document.FreeMemory();
            document.Dispose();
            // Progress is set to complete whether the split finished or was stopped.
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
        }
        protected void ConvertByCustom(Document document, ItemInfomation itemInfo, string rang)
        {
            // Each comma-separated entry is turned into a page list by FPageNum.GetPage and
            // written as one file.
            var pageRanges = rang.Split(',');
            foreach (var item in pageRanges)
            {
                var pages = FPageNum.GetPage(item);

                // An entry that yields no pages abandons the custom split and falls back to one
                // file per page, even after earlier entries were written.
                if (pages.Count <= 0)
                {
                    ConvertByPage(document, itemInfo, "");
                    return;
                }
                this.SplitPage(document, itemInfo, pages.ToArray());
                // A stop or delete ends the split, as SplitPage may have disposed the document.
                if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    return;
                }
            }
        }

        protected void ConvertByPage(Document document, ItemInfomation itemInfo, string rang)
        {
            int pagesPerFile;
            int start = 1;
            // Progress is measured against the whole document here, whatever range was selected.
            itemInfo.MaxConvertPages = itemInfo.TotalPages;

            if (rang == "")
            {
                // Empty range text means one page per file.
                pagesPerFile = 1;
            }
            else
            {
                // Only the first comma-separated number counts; if it fails to parse, pagesPerFile
                // becomes 0.
                int.TryParse(rang.Split(',')[0], out pagesPerFile);
            }
            var matches = string.Empty;
            do
            {
                // AnalyzeInterval gives the span text for the chunk starting at start, GetPage
                // turns it into page numbers, and start moves past the last one, e.g. a chunk
                // ending on page 3 makes the next start at 4.
                matches = FPageNum.AnalyzeInterval(start, itemInfo.MaxConvertPages, pagesPerFile);
                var pages = FPageNum.GetPage(matches);
                if (pages.Count <= 0)
                {
                    // A chunk with no pages stops the split with an error.
                    throw new Exception("分割模式设置出错");
                }
                SplitPage(document, itemInfo, pages.ToArray());
                start = pages.Last() + 1;

            } while (start <= itemInfo.MaxConvertPages && matches != "" && itemInfo.Status != StatusType.Delete && itemInfo.Status != StatusType.Stop);

        }

        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }

        /// <summary>
        /// Copies the listed pages into a new document, stamps it and saves it; pageList must hold
        /// at least one page number.
        /// </summary>
        public void SplitPage(Document document, ItemInfomation itemInfo, params int[] pageList)
        {
            // A list starting beyond the last page writes nothing.
            if (pageList[0] > document.Pages.Count)
            {
                return;
            }

            // An earlier range that ended on the last page left the result pointing at its file.
            var pathSaveFileFolder = File.Exists(itemInfo.FileConvertPath) ? Path.GetDirectoryName(itemInfo.FileConvertPath) : itemInfo.FileConvertPath;

            if (!Directory.Exists(pathSaveFileFolder))
            {
                Directory.CreateDirectory(pathSaveFileFolder);
            }

            var fileName = Path.GetFileNameWithoutExtension(itemInfo.SourceFilePath);
            var outputFile = "";
            // The suffix is _first-last for several pages, e.g. _4-6, or _first for one page, e.g.
            // _4; GetUniquePath builds the final path.
            if (pageList.Length > 1)
            {

                outputFile = GeneralUtility.GetUniquePath(pathSaveFileFolder, fileName, ".pdf",
                    "_" + pageList[0].ToString() + "-" + pageList[pageList.Length - 1].ToString());
            }
            else
            {
                outputFile = GeneralUtility.GetUniquePath(pathSaveFileFolder, fileName, ".pdf",
                    "_" + pageList[0].ToString());
            }
            var toPdf = new Aspose.Pdf.Document();

            for (int i = 0; i < pageList.Length; i++)
            {
                // While paused, i is stepped back so the same page is retried, with no sleep
                // between checks.
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    continue;
                }
                toPdf.Pages.Add(document.Pages[pageList[i]]);

                itemInfo.PersentValue++;

                // Stop or delete releases both the chunk and the source document and saves nothing
                // for this chunk.
                if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    toPdf.FreeMemory();
                    toPdf.Dispose();
                    document.FreeMemory();
                    document.Dispose();
                    return;
                }
            }

            AddStamp(toPdf);
            toPdf.Save(outputFile);
            toPdf.FreeMemory();
            toPdf.Dispose();
            // A chunk ending on the final page makes its file the result; otherwise the result is
            // the folder with a trailing backslash, which the next call turns back into the
            // folder.
            if (document.Pages.Count == pageList.LastOrDefault())
            {
                itemInfo.FileConvertPath = outputFile;
                return;
            }

            itemInfo.FileConvertPath = Path.GetDirectoryName(outputFile);
            if (itemInfo.FileConvertPath != null && !itemInfo.FileConvertPath.EndsWith(@"\"))
            {
                itemInfo.FileConvertPath += "\\";
            }
        }
    }
}
