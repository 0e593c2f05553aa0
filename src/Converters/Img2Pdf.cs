/*
 * Turns images into PDF files with Aspose.Pdf, one page per image, sized to the image and with no
 * margins. A single item goes through Convert(ItemInfomation), which calls the single-image
 * Img2PDFNest. Batches work differently: each image is written to its own numbered PDF in a
 * timestamped temporary folder, then all those pages are appended into one merged file and the
 * folder is deleted. When the uniform-size settings are on, every image is first rescaled to the
 * width of the widest one and saved as a PNG in that folder. A single-image conversion that fails
 * is retried once on a copy shrunk to a third of its size.
 */
using ValdeLia.Utility.General;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// 图片转pdf
    /// </summary>
    public class Img2Pdf : ConversionCheck
    {
        /// <summary>
        /// Loads the image only to record its resolution as "width*height" in pixels, for example
        /// "1920*1080". An image always counts as one page.
        /// </summary>
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            var bitmapImage = ValdeLia.Utility.General.ImagesUtility.SourceFrom(itemInfo.SourceFilePath);
            itemInfo.PictureResolution = string.Format("{0}*{1}", bitmapImage.PixelWidth, bitmapImage.PixelHeight);
            return 1;
        }
        /// <summary>
        /// Marks the item as one page and writes the PDF to the path from GetFilePath. It then sets
        /// progress equal to the page count, so the item reads as complete, and points
        /// FileConvertPath at the output.
        /// </summary>
        protected override void Convert(ItemInfomation itemInfo)
        {
            itemInfo.MaxConvertPages = 1;
            var savePath = GetFilePath(itemInfo);
            Img2PDFNest(itemInfo.SourceFilePath, savePath, false);
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            itemInfo.FileConvertPath = savePath;
        }

        /// <summary>
        /// 图片转换为单页PDF
        /// </summary>
        /// <param name="sourcePath">源图片路径</param>
        /// <param name="savePath">保存的Pdf路径</param>
        /// <param name="isCropImage">是否裁剪图片</param>
        public void Img2PDFNest(string sourcePath, string savePath, bool isCropImage = false)
        {
            // Any exception is held here rather than thrown at once. This lets the finally block
            // release the document, the stream and any shrunk copy before it decides whether to
            // retry or rethrow.
            Exception exception = null;
            Aspose.Pdf.Document document = null;
            FileStream fileStream = null;
            // This intermediate PDF is added to Globals.TempFileList in the finally block, but
            // only when a document object was created.
            var tempPath = GeneralUtility.GetFilePathOfTimeStamp(".pdf");
            var croppedTemp = false;
            try
            {
                // On the retry pass the source is swapped for a shrunk JPEG copy, and croppedTemp
                // makes sure that copy is deleted afterwards.
                if (isCropImage)
                {
                    sourcePath = CropBoxImage(sourcePath);
                    croppedTemp = true;
                }
                // The page size comes from the image's unscaled size, rounded up so the page is
                // never smaller than the image; for example 612.4 x 791.2 becomes a 613 x 792
                // page.
                var imageSize = ValdeLia.Utility.General.ImagesUtility.NonScaledSize(sourcePath);
                imageSize.Width = Math.Ceiling(imageSize.Width);
                imageSize.Height = Math.Ceiling(imageSize.Height);

                // The stream is handed to the Aspose image below and stays open until the finally
                // block, after the document has been saved.
                fileStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read);
                byte[] streamArr = new byte[fileStream.Length];
                fileStream.Read(streamArr, 0, int.Parse(fileStream.Length.ToString()));
                document = new Aspose.Pdf.Document();
                Aspose.Pdf.Page page = document.Pages.Add();
                // Zero margins, plus a crop box equal to the page size, make the image fill the
                // page exactly.
                page.PageInfo.Margin.Bottom = 0;
                page.PageInfo.Margin.Top = 0;
                page.PageInfo.Margin.Left = 0;
                page.PageInfo.Margin.Right = 0;
                page.SetPageSize(imageSize.Width, imageSize.Height);
                page.CropBox = new Aspose.Pdf.Rectangle(0, 0, imageSize.Width, imageSize.Height);
                Aspose.Pdf.Image img = new Aspose.Pdf.Image { ImageStream = fileStream };
                page.Paragraphs.Add(img);
                // The page is saved to the temporary path and reopened, so the optional
                // optimization and the stamp act on the saved document instead of the one being
                // built.
                document.Save(tempPath);
                document.FreeMemory();
                document.Dispose();
                document = new Aspose.Pdf.Document(tempPath);

                // Compression depends on a global setting. When it is on, images are recompressed
                // at quality 40 and downsampled to at most 300 dpi, while fonts stay embedded.
                if (SystemInfos.Singleton.IsCompressionImagesToPDF)
                {
                    //压缩PDF
                    var optimizationOptions = new Aspose.Pdf.Optimization.OptimizationOptions()
                    {
                        RemoveUnusedObjects = true,
                        RemoveUnusedStreams = true,
                        UnembedFonts = false,
                        LinkDuplcateStreams = true,
                        AllowReusePageContent = true,
                    };
                    optimizationOptions.ImageCompressionOptions.CompressImages = true;
                    optimizationOptions.ImageCompressionOptions.ImageQuality = 40;
                    optimizationOptions.ImageCompressionOptions.ResizeImages = true;
                    optimizationOptions.ImageCompressionOptions.MaxResolution = 300;
                    document.OptimizeResources(optimizationOptions);
                }
                // The stamp is applied to every output, compressed or not, just before the final
                // save, which also sets a default font name.
                AddStamp(document, null);
                document.Save(savePath, new Aspose.Pdf.PdfSaveOptions() { DefaultFontName = "Microsoft YaHei" });
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                // This cleanup runs whether the conversion succeeded or failed.
                if (document != null)
                {
                    document.FreeMemory();
                    document.Dispose();
                    Globals.TempFileList.Add(tempPath);
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
                FlushMemory();
                // Only the temporary shrunk copy is deleted. sourcePath was reassigned to that
                // copy, so the caller's image is left alone.
                if (croppedTemp)
                {
                    File.Delete(sourcePath);
                }
                //截取内容为空，最后按照原图再次解析
                if (isCropImage)
                {
                    // On the shrink pass any error is final and is rethrown to the caller.
                    if (exception != null)
                    {
                        throw exception;
                    }
                }
                else
                {
                    if (exception != null)
                    {
                        // On the first pass a failure calls this method once more with isCropImage
                        // true, reusing savePath. If that retry succeeds, the first error is
                        // dropped. Because the call is made from the finally block, it runs after
                        // this attempt's resources have been released.
                        Img2PDFNest(sourcePath, savePath, true);
                    }
                }
            }
        }


        /// <summary>
        /// 多个图片合并转换为PDF
        /// </summary>
        /// <param name="sourcePath">图片路径列表</param>
        /// <param name="savePath">保存路径</param>
        /// <param name="stopAction">是否停止转换</param>
        /// <param name="bIsUniformSize">是否统一图片宽度</param>
        public void Img2PDFNest(string[] sourcePath, string savePath, Func<bool> stopAction, bool bIsUniformSize)
        {
            try
            {
                // Paths that no longer exist are dropped first, so the indices and the width
                // maximum cover only real files.
                sourcePath = sourcePath.Where(x => File.Exists(x)).ToArray();
                var maxWidth = 0;
                var length = sourcePath.Length;
                // This timestamped folder holds the per-image PDFs and the resized PNGs, and it is
                // deleted in full once the merge has been saved.
                var fileFolder = GeneralUtility.GetFilePathOfTimeStamp("");
                if (!Directory.Exists(fileFolder))
                {
                    Directory.CreateDirectory(fileFolder);
                }
                if (bIsUniformSize)
                {
                    // The widest image sets the common width. If no listed file exists, this Max
                    // call throws on the empty sequence.
                    maxWidth = (int)Math.Ceiling(sourcePath.Max(x => ValdeLia.Utility.General.ImagesUtility.NonScaledSize(x).Width));
                }
                var pdfList = new List<string>();
                for (int i = 0; i < length; i++)
                {
                    try
                    {
                        // The stop check runs before each image. A stop returns at once, without
                        // merging the pages done so far or writing savePath.
                        if (stopAction?.Invoke() ?? false)
                        {
                            return;
                        }
                        // Page files are named by index (0.pdf, 1.pdf, ...), which keeps the
                        // merged pages in input order.
                        var pagePdf = Path.Combine(fileFolder, i.ToString() + ".pdf");
                        if (bIsUniformSize)
                        {
                            var imageSize = ValdeLia.Utility.General.ImagesUtility.NonScaledSize(sourcePath[i]);
                            imageSize.Width = Math.Ceiling(imageSize.Width);
                            imageSize.Height = Math.Ceiling(imageSize.Height);
                            // Each image is scaled to maxWidth, and its height is scaled by the
                            // same ratio. With maxWidth 1200, an 800 x 600 image becomes 1200 x
                            // ceil(1.5 * 600) = 1200 x 900. Narrower images are enlarged.
                            var resizedImg = ValdeLia.Utility.General.ImagesUtility.ToBitmap(ValdeLia.Utility.General.ImagesUtility.ResizeImage(ValdeLia.Utility.General.ImagesUtility.ToBitmapImage(ValdeLia.Utility.General.ImagesUtility.From(sourcePath[i])), maxWidth, (int)Math.Ceiling((maxWidth / imageSize.Width) * imageSize.Height)));
                            var resizedPath = GeneralUtility.GetFilePathOfTimeStamp(".png", fileFolder);
                            resizedImg.Save(resizedPath, ImageFormat.Png);
                            Globals.TempFileList.Add(resizedPath);
                            resizedImg.Dispose();
                            // The resized PNG goes through the single-image overload with
                            // isCropImage false, so it still gets the shrink-and-retry fallback.
                            Img2PDFNest(resizedPath, pagePdf);
                        }
                        else
                        {

                            Img2PDFNest(sourcePath[i], pagePdf);
                        }
                        pdfList.Add(pagePdf);
                    }
                    catch (Exception ex)
                    {
                        // Any failure ends the whole batch, and nothing is merged; FlushMemory
                        // still runs for that image.
                        throw ex;
                    }
                    finally
                    {
                        FlushMemory();
                    }
                }
                var newDocument = new Aspose.Pdf.Document();
                var parts = new List<Aspose.Pdf.Document>();
                foreach (var item in pdfList)
                {
                    // A page PDF missing from disk is skipped instead of failing the merge, and an
                    // empty document adds no pages.
                    if (!File.Exists(item)) continue;

                    var document = new Aspose.Pdf.Document(item);
                    parts.Add(document);
                    if (document.Pages.Count > 0)
                    {
                        newDocument.Pages.Add(document.Pages);
                    }
                }
                newDocument.Save(savePath);
                newDocument.FreeMemory();
                newDocument.Dispose();
                // The parts are closed and their folder removed only after the merged PDF is
                // saved, as its pages may still refer to them.
                parts.ForEach(x => x.Dispose());
                if (Directory.Exists(fileFolder))
                    Directory.Delete(fileFolder, true);
            }
            finally
            {
                FlushMemory();
            }
        }

        /// <summary>
        /// 图片框内容剪切
        /// </summary>
        /// <param name="sourcePath"></param>
        private string CropBoxImage(string sourcePath)
        {
            // The shrunk copy is written as a JPEG under a timestamped name with no folder, so it
            // lands relative to the working directory.
            var tempImageJpgPath = GeneralUtility.GetTimeStamp() + "_temp.jpg";
            var clsFromImage = Image.FromFile(sourcePath);
            // No region is cut out here. The whole image is redrawn at a third of its width and
            // height, e.g. 3000 x 1500 becomes 1000 x 500, and the int cast truncates fractional
            // sizes.
            float width = (float)clsFromImage.Width / 3;
            float height = (float)clsFromImage.Height / 3;
            Bitmap clsToBitmap = new Bitmap((int)width, (int)height);
            using (var graph = Graphics.FromImage(clsToBitmap))
            {
                graph.DrawImage(clsFromImage, 0, 0, width, height);
            }
            // The source image is disposed before the save, which releases the hold Image.FromFile
            // keeps on its file.
            clsFromImage.Dispose();
            clsToBitmap.Save(tempImageJpgPath, ImageFormat.Jpeg);
            clsToBitmap.Dispose();
            return tempImageJpgPath;
        }

        protected override void Convert(ItemInfomation[] itemInfoList)
        {
            //单个文件转换
            if (itemInfoList.Length == 1)
            {
                // A single item takes the ordinary path and gets its own PDF, not a merged one.
                Convert(itemInfoList[0]);
                return;
            }
            try
            {
                // Uniform width applies only when both the uniform-size setting and the
                // combine-images setting are on.
                var isImageUniformWidth = SystemInfos.Singleton.IsUniformImgPageSize && SystemInfos.Singleton.IsCombineImagesToPDF;

                var maxWidth = 0;

                // The merged file goes into the first item's FileConvertPath, used here as a
                // folder. Its name is built from the first image's file name, the literal 图片转PDF
                // and the current time as yyyyMMdd_HHmmss.
                var firstFilePath = Path.Combine(itemInfoList[0].FileConvertPath, string.Format("{0}_图片转PDF_{1:yyyyMMdd_HHmmss}.pdf", Path.GetFileNameWithoutExtension(itemInfoList[0].SourceFilePath), DateTime.Now));
                var length = itemInfoList.Length;
                var fileFolder = GeneralUtility.GetFilePathOfTimeStamp("");
                if (!Directory.Exists(fileFolder))
                {
                    Directory.CreateDirectory(fileFolder);
                }
                if (isImageUniformWidth)
                {
                    maxWidth = (int)Math.Ceiling(itemInfoList.Max(x => ValdeLia.Utility.General.ImagesUtility.NonScaledSize(x.SourceFilePath).Width));
                }
                var pdfList = new List<string>();
                for (int i = 0; i < length; i++)
                {
                    var itemInfo = itemInfoList[i];
                    try
                    {
                        //如果转换停止，退出
                        if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                            return;
                        //暂停
                        if (itemInfo.Status == StatusType.Pause)
                        {
                            // Pause polls every 50 ms by retrying the same index, so the loop
                            // stays on this item until its status changes. The finally below
                            // still advances progress, so each poll takes that step back.
                            i--;
                            itemInfo.PersentValue--;
                            System.Threading.Thread.Sleep(50);
                            continue;
                        }

                        // Page files are indexed by position in itemInfoList, so a failed item
                        // leaves a gap in the numbering but does not change the page order.
                        var pagePdf = Path.Combine(fileFolder, i.ToString() + ".pdf");
                        itemInfo.MaxConvertPages = 1;
                        if (isImageUniformWidth)
                        {
                            var imageSize = ValdeLia.Utility.General.ImagesUtility.NonScaledSize(itemInfo.SourceFilePath);
                            imageSize.Width = Math.Ceiling(imageSize.Width);
                            imageSize.Height = Math.Ceiling(imageSize.Height);
                            var resizedImg = ValdeLia.Utility.General.ImagesUtility.ToBitmap(ValdeLia.Utility.General.ImagesUtility.ResizeImage(ValdeLia.Utility.General.ImagesUtility.ToBitmapImage(ValdeLia.Utility.General.ImagesUtility.From(itemInfo.SourceFilePath)), maxWidth, (int)Math.Ceiling((maxWidth / imageSize.Width) * imageSize.Height)));
                            var resizedPath = GeneralUtility.GetFilePathOfTimeStamp(".png", fileFolder);
                            resizedImg.Save(resizedPath, ImageFormat.Png);
                            Globals.TempFileList.Add(resizedPath);
                            resizedImg.Dispose();
                            Img2PDFNest(resizedPath, pagePdf);
                        }
                        else
                        {
                            Img2PDFNest(itemInfo.SourceFilePath, pagePdf);
                        }
                        pdfList.Add(pagePdf);
                        // Only items that succeed are pointed at the merged file.
                        itemInfo.FileConvertPath = firstFilePath;
                    }
                    catch (Exception ex)
                    {
                        // A failing image is marked Error and logged, and the loop goes on, so the
                        // merged PDF simply lacks that page.
                        itemInfo.Status = StatusType.Error;
                        itemInfo.Error = ex;
                        LogHelper.WriteLog(ex.ToString(), false);
                    }
                    finally
                    {
                        // Progress advances once per item whatever the outcome, errors and stops
                        // included.
                        itemInfo.PersentValue++;
                        FlushMemory();
                    }
                }
                var newDocument = new Aspose.Pdf.Document();
                var parts = new List<Aspose.Pdf.Document>();
                foreach (var item in pdfList)
                {
                    if (!File.Exists(item)) continue;
                    var document = new Aspose.Pdf.Document(item);
                    parts.Add(document);
                    if (document.Pages.Count > 0)
                    {
                        newDocument.Pages.Add(document.Pages);
                    }

                }
                // The merge runs even when some items failed, and holds only the pages that were
                // produced.
                newDocument.Save(firstFilePath);
                newDocument.FreeMemory();
                newDocument.Dispose();
                // The parts are closed and their folder removed only after the merged PDF is
                // saved, as its pages may still refer to them.
                parts.ForEach(x => x.Dispose());
                if (Directory.Exists(fileFolder))
                    Directory.Delete(fileFolder, true);
            }
            catch (Exception)
            {
                // A failed merge writes no PDF, so it fails every item.
                throw;
            }
            finally
            {
                FlushMemory();
            }
        }
    }
}
