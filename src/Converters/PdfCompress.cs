/*
 * Shrinks a PDF by moving each selected page into its own document, optimizing it with Aspose
 * resource optimization and image compression, merging the results, optimizing the merged document
 * once more and saving it. GetPageCount also starts a background trial run on a copy of the item
 * into a temp file to fill in the estimated size, without waiting for it. Convert stamps the
 * document first and afterwards reports the real size, failing when the output is not smaller than
 * the source.
 */
using Aspose.Pdf.Optimization;
using ValdeLia.Utility.General;
using ValdeLia.Utility.SoftUtility;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// 压缩文件
    /// </summary>
    public class PdfCompress : PDFBase
    {
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            // The count is returned at once; the background trial runs whatever it is and later
            // sets FileEstimateSize to a size text or to "--".
            int pageCount = base.GetPageCount(itemInfo);
            itemInfo.FileEstimateSize = "计算中";
            Task.Factory.StartNew(() =>
            {
                // The trial works on the object returned by GeneralUtility.Copy; only
                // FileEstimateSize is written to itemInfo itself.
                var tmpItemInfo = GeneralUtility.Copy(itemInfo);
                if (!File.Exists(tmpItemInfo.SourceFilePath))
                    return;
                // The temp file is removed in the finally block on success and failure alike.
                string tmpPath = Path.GetTempFileName();
                try
                {
                    tmpItemInfo.TotalPages = pageCount;
                    tmpItemInfo.TotalPagesStr = pageCount.ToString();
                    tmpItemInfo.FileConvertPath = tmpPath;
                    Aspose.Pdf.Document pdf = new Aspose.Pdf.Document(tmpItemInfo.SourceFilePath, tmpItemInfo.Password);
                    this.InitPageList(tmpItemInfo, true, true);
                    pdf.Decrypt();
                    CompressPages(pdf, tmpItemInfo, tmpPath);
                    FileInfo fileInfo = new FileInfo(tmpPath);
                    // Sizes of 1 MiB or more are shown in MB, smaller ones in KB, with two
                    // decimals: 1,572,864 bytes give 1.50MB and 524,288 bytes give 512.00KB.
                    itemInfo.FileEstimateSize = fileInfo.Length / 1024f / 1024f >= 1f ? string.Format("{0:F2}", fileInfo.Length / 1024f / 1024f) + "MB" : string.Format("{0:F2}", fileInfo.Length / 1024f) + "KB";
                }
                catch (Exception)
                {
                    // A trial that fails gives no estimate, as for a file that cannot be compressed.
                    itemInfo.FileEstimateSize = "--";
                }
                finally
                {
                    File.Delete(tmpPath);
                }
            });
            return pageCount;
        }

        protected override void Convert(ItemInfomation itemInfo)
        {
            string saveFilePath = GetFilePath(itemInfo);
            using (Aspose.Pdf.Document pdf = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password))
            {
                Init(itemInfo, pdf);
                this.InitPageList(itemInfo, true, true);
                pdf.Decrypt();

                int index = 0;
                // The predicate counts its own calls and is true on the first call and on the call
                // whose count equals the page count.
                base.AddStamp(pdf, () =>
                {
                    index++;
                    if (index == 1 || index == pdf.Pages.Count)
                    {
                        return true;
                    }
                    return false;
                });

                CompressPages(pdf, itemInfo, saveFilePath);
            }
            // CompressPages returns without saving when the item is stopped or deleted, so this
            // check then runs only if a file already exists at that path.
            if (File.Exists(saveFilePath))
            {
                FileInfo compressedFile = new FileInfo(saveFilePath);
                long originSize = new FileInfo(itemInfo.SourceFilePath).Length;
                // An output that is not smaller counts as a failure: the estimate is reset and the
                // exception ends this item.
                if (compressedFile.Length >= originSize)
                {
                    itemInfo.FileEstimateSize = "--";
                    throw new Exception("错误信息:对不起!此文件已无法再压缩");
                }
                itemInfo.FileEstimateSize = compressedFile.Length / 1024f / 1024f >= 1f ? string.Format("{0:F2}", compressedFile.Length / 1024f / 1024f) + "MB" : string.Format("{0:F2}", compressedFile.Length / 1024f) + "KB";
            }
        }

        protected override void Convert(ItemInfomation[] itemInfos)
        {
            // An exception from one item ends the loop, so later items are not processed.
            foreach (var itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }

        private void CompressPages(Aspose.Pdf.Document pdf, ItemInfomation itemInfo, string savePath)
        {
            var options = new OptimizationOptions();
            options.RemoveUnusedObjects = true;
            options.RemoveUnusedStreams = true;
            options.UnembedFonts = false;
            options.LinkDuplcateStreams = true;
            options.AllowReusePageContent = true;
            options.ImageCompressionOptions.CompressImages = true;
            string tmpDir = Path.Combine(Path.GetTempPath(), SoftUtility.SoftInfo.SoftEngName) + "\\" + itemInfo.FileIndex.ToString();
            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            List<Aspose.Pdf.Document> pageDocuments = new List<Aspose.Pdf.Document>();
            // One progress step per page compressed, one per page merged and one more, e.g. 10
            // selected pages give 21; the final step comes from setting PersentValue to the
            // maximum.
            itemInfo.MaxConvertPages = itemInfo.Pagelist.Count * 2 + 1;
            for (int i = 0; i < itemInfo.Pagelist.Count; i++)
            {
                // While paused, the same index is retried every 50 ms; a stop or delete frees all
                // documents and returns without saving or setting FileConvertPath.
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    Thread.Sleep(50);
                    continue;
                }
                if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    foreach (var pageDocument in pageDocuments)
                    {
                        pageDocument.FreeMemory();
                        pageDocument.Dispose();
                    }
                    pdf.FreeMemory();
                    pdf.Dispose();
                    return;
                }
                // Pagelist values index pdf.Pages directly, which Aspose numbers from 1.
                int pageIndex = itemInfo.Pagelist[i];
                Aspose.Pdf.Document tmpPdf = new Aspose.Pdf.Document();
                tmpPdf.Pages.Add(pdf.Pages[pageIndex]);
                Compress(tmpPdf, options, itemInfo.PDFCompressQuality);
                pageDocuments.Add(tmpPdf);
                itemInfo.PersentValue++;
                FlushMemory();
            }
            Aspose.Pdf.Document newPdf = new Aspose.Pdf.Document();
            foreach (var pageDocument in pageDocuments)
            {
                newPdf.Pages.Add(pageDocument.Pages);
                pageDocument.FreeMemory();
                pageDocument.Dispose();
                itemInfo.PersentValue++;
            }

            // The second pass runs on the merged pages together, so options such as linking
            // duplicate streams can act across pages.
            Compress(newPdf, options, itemInfo.PDFCompressQuality);
            newPdf.Save(savePath);
            newPdf.FreeMemory();
            newPdf.Dispose();
            try
            {
                Directory.Delete(tmpDir, true);
            }
            catch
            {
            }
            pdf.FreeMemory();
            pdf.Dispose();
            itemInfo.FileConvertPath = savePath;
            itemInfo.PersentValue = itemInfo.MaxConvertPages;

        }



        /// <summary>
        /// quality must be in 1..100, otherwise 50 is used. On each failure quality is raised by
        /// 10, and it gives up after 100 without throwing. For example, 30 is tried as 30, 40, ...
        /// 100.
        /// </summary>
        private void Compress(Aspose.Pdf.Document tmpPDF, OptimizationOptions optimization, int quality = 30)
        {
            // For example, 0 or 150 becomes 50 and is then tried as 50, 60, up to 100, six
            // attempts at most.
            if (quality > 100 || quality <= 0)
            {
                quality = 50;
            }
            while (quality <= 100)
            {
                try
                {
                    optimization.ImageCompressionOptions.ImageQuality = quality;
                    tmpPDF.OptimizeResources(optimization);
                    break;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("压缩失败,当前质量:" + quality + "-失败原因:" + ex.Message, false);
                    quality += 10;
                    continue;
                }
            }
        }
    }
}
