/*
 * Merges several items into one PDF by copying the selected pages of each source into a new
 * document. An image source is first turned into a temporary PDF, and in image-PDF mode a PDF
 * source is rasterised and rebuilt as one. A failing item is marked as an error, and the merge
 * carries on with the others. After all sources, pages may be made a uniform width through a
 * temporary file; then the stamp is added and the result is saved to the first item's output path
 * or an explicit path. Source documents and temporary files are released only after saving.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using ValdeLia.Helper;
using ValdeLia.Utility.General;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;


namespace PDFConvert.Common.Converters
{
    public class PdfMerge : PDFBase
    {
        /// <summary>
        /// An image source counts as one page; any other file uses the base page count.
        /// </summary>
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            if (CheckFileExt(Path.GetExtension(itemInfo.SourceFilePath), ConvertFormat.Img2Pdf))
            {
                return 1;
            }
            return base.GetPageCount(itemInfo);
        }

        /// <summary>
        /// A single item produces no output; merging happens only through the array overload.
        /// </summary>
        protected override void Convert(ItemInfomation itemInfo)
        {
            //DoNothing
        }

        protected override void Convert(ItemInfomation[] itemInfos)
        {
            Merge(itemInfos);
        }
        /// <summary>
        /// 合并
        /// </summary>
        /// <param name="path">指定绝对地址</param>
        public bool Merge(ItemInfomation[] itemInfoList, string path = "")
        {
            var tempFiles = new List<string>();
            var sources = new List<Aspose.Pdf.Document>();
            // The output path comes from the first item, so the array must hold at least one item.
            var filename = GetFilePath(itemInfoList[0]);
            // With an explicit path, any file already at the default path is deleted and the
            // explicit path is used instead.
            if (path != "")
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                filename = path;
            }
            if (!Directory.Exists(Path.GetDirectoryName(filename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
            }

            string tmpPdfFile;
            var pdf = new Aspose.Pdf.Document();
            foreach (var itemInfo in itemInfoList)
            {
                try
                {
                    // Reads the temporary copy when the item says to use it, otherwise the
                    // original file.
                    var sourcePath = itemInfo.IsUsedTempPath ? itemInfo.TempPath : itemInfo.SourceFilePath;
                    var ext = Path.GetExtension(sourcePath);
                    var isImg = this.CheckFileExt(ext, ConvertFormat.Img2Pdf);

                    if (isImg)
                    {
                        // An image is converted into a timestamp-named temporary PDF; if no file
                        // appears, the conversion is retried with the extra true argument.
                        tmpPdfFile = GeneralUtility.GetFilePathOfTimeStamp(".pdf");
                        Img2Pdf img2Pdf = new Img2Pdf();
                        img2Pdf.Img2PDFNest(sourcePath, tmpPdfFile);
                        if (!File.Exists(tmpPdfFile))
                        {
                            img2Pdf.Img2PDFNest(sourcePath, tmpPdfFile, true);
                        }
                        sourcePath = tmpPdfFile;
                        tempFiles.Add(tmpPdfFile);
                    }
                    var itemPdf = new Aspose.Pdf.Document(sourcePath, itemInfo.Password);

                    InitPageList(itemInfo);

                    // In image-PDF mode each PDF source is rendered to PNG files, rebuilt into a
                    // temporary PDF that replaces itemPdf, and the PNG folder is removed; the
                    // callback lets the rebuild end on stop or delete.
                    if (SystemInfos.Singleton.IsImagesPDF && !isImg)
                    {
                        tmpPdfFile = GeneralUtility.GetFilePathOfTimeStamp(".pdf");
                        var tmpImgFilePath = Path.Combine(Path.GetDirectoryName(tmpPdfFile), Path.GetFileNameWithoutExtension(tmpPdfFile));

                        var imgPaths = GetAllImage(itemPdf, tmpImgFilePath, PicFormat.PNG);
                        Img2Pdf img2Pdf = new Img2Pdf();
                        img2Pdf.Img2PDFNest(imgPaths.ToArray(), tmpPdfFile, () =>
                        {
                            return itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop;
                        }, false);
                        if (!File.Exists(tmpPdfFile))
                        {
                            img2Pdf.Img2PDFNest(sourcePath, tmpPdfFile, true);
                        }

                        if (Directory.Exists(tmpImgFilePath))
                        {
                            Directory.Delete(tmpImgFilePath, true);
                        }

                        itemPdf.FreeMemory();
                        itemPdf.Dispose();
                        itemPdf = new Aspose.Pdf.Document(tmpPdfFile, itemInfo.Password);
                        tempFiles.Add(tmpPdfFile);
                    }
                    sources.Add(itemPdf);


                    // Pagelist holds page numbers into itemPdf; a pause retries the same page
                    // after 50 ms sleeps.
                    for (int j = 0; j < itemInfo.Pagelist.Count; j++)
                    {
                        if (itemInfo.Status == StatusType.Pause)
                        {
                            j--;
                            Thread.Sleep(50);
                            continue;
                        }
                        pdf.Pages.Add(itemPdf.Pages[itemInfo.Pagelist[j]]);
                        // Progress rises for every page but the last one of each item.
                        if (j != itemInfo.Pagelist.Count - 1)
                        {
                            itemInfo.PersentValue++;
                        }

                        // Stop or delete releases this item's document and ends its page loop, but
                        // the merge goes on with the next item and this item still gets the merged
                        // file as its result.
                        if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                        {
                            itemPdf.FreeMemory();
                            itemPdf.Dispose();
                            break;
                        }
                    }
                    // Each item that gets here shares the one merged file as its result.
                    itemInfo.FileConvertPath = filename;

                }
                catch (Exception ex)
                {
                    // The error is recorded on the item and logged; pages it already added stay in
                    // the merge.
                    itemInfo.Status = StatusType.Error;
                    itemInfo.Error = ex;
                    LogHelper.WriteLog(ex.ToString(), false);
                }
            }

            // UniformPageWidth writes the resized document into the stream, which is saved to a
            // temporary PDF and reopened from that file as the document to stamp and save.
            if (SystemInfos.Singleton.IsUniformPageSize)
            {
                MemoryStream stream = new MemoryStream();

                UniformPageWidth(pdf, ref stream);

                tmpPdfFile = GeneralUtility.GetFilePathOfTimeStamp(".pdf");
                var temp = new Aspose.Pdf.Document(stream);

                temp.Save(tmpPdfFile);
                temp.FreeMemory();
                temp.Dispose();

                if (File.Exists(tmpPdfFile))
                {
                    pdf.FreeMemory();
                    pdf.Dispose();

                    pdf = new Aspose.Pdf.Document(tmpPdfFile);

                    tempFiles.Add(tmpPdfFile);
                }


                stream.Dispose();
            }

            // The stamp is added after any resizing, so it sits on the final page sizes.
            AddStamp(pdf);
            pdf.Save(filename);
            pdf.FreeMemory();
            pdf.Dispose();
            // The sources are disposed only now, as the merged pages may refer to them until it is saved.
            foreach (var source in sources)
            {
                source.FreeMemory();
                source.Dispose();
            }
            // Deleting temporary files is best effort; a failed delete is ignored.
            try
            {
                foreach (var item in tempFiles)
                {
                    if (File.Exists(item))
                    {
                        File.Delete(item);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Returns true whenever it gets this far, even if some items were marked as errors.
            FlushMemory();
            return true;
        }



    }
}
