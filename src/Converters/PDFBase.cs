/*
 * Wraps Aspose.Pdf for the PDF converters: it counts pages, substitutes missing fonts, scales
 * pages to one width, sets page rotation and renders pages to image files, either into a folder or
 * combined into an image-only PDF. GetImagePDFAsync drives GetAllImageAsync and then Img2Pdf, and
 * the two cancellation sources link them, since cancelling the image-PDF source cancels the
 * rendering source that is current at that moment. The stream overloads of UniformPageWidth and
 * ChangeRotation work on a new document holding the source pages and, when that fails, save the
 * source document to the stream instead.
 */
using Aspose.Pdf.Facades;
using Aspose.Pdf.Text;
using ValdeLia.Utility.General;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PDFConvert.Common.Converters
{
    public abstract class PDFBase : ConversionCheck
    {
        /// <summary>
        /// Stops the rendering loop in GetAllImageAsync; each call of that method replaces it with
        /// a new source, so a cancel on an earlier instance does not reach a later call.
        /// </summary>
        public CancellationTokenSource GetAllImageAsyncTaskCancel { get; set; } = new CancellationTokenSource();
        /// <summary>
        /// Replaced on each GetImagePDFAsync call; its cancellation is forwarded to the rendering
        /// source and is also polled by the image-to-PDF step.
        /// </summary>
        public CancellationTokenSource GetImagePdfAsyncTaskCancel { get; set; } = new CancellationTokenSource();

        /// <summary>
        /// Returns the page count, or -1 when opening fails with a message that mentions a password
        /// in any letter case, or -2 for other failures, which are also stored in itemInfo.Error.
        /// The password is passed only when one is set.
        /// </summary>
        public override int GetPageCount(Models.ItemInfomation itemInfo)
        {
            try
            {
                Aspose.Pdf.Document document;
                if (string.IsNullOrEmpty(itemInfo.Password))
                {
                    document = new Aspose.Pdf.Document(itemInfo.SourceFilePath);
                }
                else
                {
                    document = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password);
                }
                int result = document.Pages.Count;
                document.FreeMemory();
                document.Dispose();
                GC.Collect();
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(Path.GetFileName(itemInfo.SourceFilePath) + "读取页数出错:" + ex.ToString(), false);
                if (ex.Message.ToLower().Contains("password"))
                {
                    return -1;
                }
                else
                {
                    itemInfo.Error = ex;
                    return -2;
                }
            }
        }

        /// <summary>
        /// Font substitution errors are ignored so the page list is still built for documents whose
        /// fonts cannot be listed or matched.
        /// </summary>
        public virtual void Init(Models.ItemInfomation itemInfo, Aspose.Pdf.Document pdf)
        {
            try
            {
                ReplaceMissingFonts(pdf);
            }
            catch (Exception)
            {
            }
            InitPageList(itemInfo, true, false);
        }

        /// <summary>
        /// 替换缺失字体
        /// </summary>
        public void ReplaceMissingFonts(Aspose.Pdf.Document pdf)
        {
            // Every font that FontRepository.FindFont cannot find gets a substitution to a fixed
            // font; the substitutions go into FontRepository's static list, so they also apply to
            // documents opened later.
            var fonts = pdf.FontUtilities.GetAllFonts();
            foreach (var font in fonts)
            {
                try
                {
                    FontRepository.FindFont(font.FontName);
                }
                catch (Exception)
                {
                    FontRepository.Substitutions.Add(new SimpleFontSubstitution(font.FontName, "Microsoft YaHei", false));
                }
            }
        }

        /// <summary>
        /// 判断文件是否加密
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        public bool IsEncrypted(Models.ItemInfomation itemInfo)
        {
            try
            {
                // Checks the encryption flag without a password; open errors are logged and
                // rethrown, so callers such as GetAllImageAsync fail on an unreadable file.
                PdfFileInfo pdfFileInfo = new PdfFileInfo(itemInfo.SourceFilePath);
                return pdfFileInfo.IsEncrypted;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("打开失败!" + ex.ToString(), false);
                throw;
            }
        }

        /// <summary>
        /// Scales each page so its shown width equals the widest shown width, keeping its aspect
        /// ratio. The shown width is the MediaBox width for unrotated and 180-degree pages and the
        /// MediaBox height for 90- and 270-degree ones. For example, unrotated pages of 600x800 and
        /// 300x400 give maxWidth 600 and a ratio of 2 for the second page, so it becomes 600x800.
        /// An empty document makes Max throw.
        /// </summary>
        public void UniformPageWidth(Aspose.Pdf.Document pdf)
        {
            Func<Aspose.Pdf.Page, double> getWidth = (x) => x.MediaBox.Width;
            Func<Aspose.Pdf.Page, double> getHeight = (x) => x.MediaBox.Height;
            var maxWidth = pdf.Pages.Max(x => (x.Rotate == Aspose.Pdf.Rotation.None) || (x.Rotate == Aspose.Pdf.Rotation.on180) ? getWidth(x) : getHeight(x));
            var ratioList = pdf.Pages.Select(x =>
            {
                var width = (x.Rotate == Aspose.Pdf.Rotation.None) || (x.Rotate == Aspose.Pdf.Rotation.on180) ? getWidth(x) : getHeight(x);
                return maxWidth / GeneralUtility.ToDouble(width, 2);
            }).ToList();
            var heightList = pdf.Pages.Select(x => (x.Rotate == Aspose.Pdf.Rotation.None) || (x.Rotate == Aspose.Pdf.Rotation.on180) ? getHeight(x) : getWidth(x)).ToList();
            Aspose.Pdf.Facades.PdfFileEditor pdfFileEditor = new Aspose.Pdf.Facades.PdfFileEditor();
            // Each page is resized on its own because every page gets its own target height.
            for (int i = 1; i <= pdf.Pages.Count; i++)
            {
                // Page numbers in Aspose are 1-based, while the two lists are 0-based, hence i -
                // 1.
                pdfFileEditor.ResizeContents(pdf, new[] { i }, PdfFileEditor.ContentsResizeParameters.PageResize(maxWidth, heightList[i - 1] * ratioList[i - 1]));
            }
        }

        /// <summary>
        /// 统一所有PDF页面宽度
        /// </summary>
        /// <param name="pdf"></param>
        public void UniformPageWidth(Aspose.Pdf.Document pdf, ref System.IO.MemoryStream memoryStream)
        {
            // Any failure, including the empty-document case of the one-argument overload, makes
            // this method write the source document to the stream instead.
            try
            {
                Aspose.Pdf.Document copy = new Aspose.Pdf.Document();
                copy.Pages.Add(pdf.Pages);
                UniformPageWidth(copy);
                copy.Save(memoryStream);
            }
            catch (Exception)
            {
                pdf.Save(memoryStream);
            }
        }



        /// <summary>
        /// 设置旋转角度
        /// </summary>
        public void ChangeRotation(Aspose.Pdf.Document pdf, Aspose.Pdf.Rotation rotate, List<int> pagesIndex = null, Action pageFinishedCallBack = null)
        {
            // pagesIndex holds 1-based page numbers and null means all pages. Pages are picked by
            // scanning the document, so numbers out of range are ignored and duplicates count
            // once; for example {2, 2, 9} on a three-page document rotates only page 2.
            List<Aspose.Pdf.Page> pageList = new List<Aspose.Pdf.Page>();
            if (pagesIndex == null)
            {
                pageList = pdf.Pages.ToList();
            }
            else
            {
                for (int i = 1; i <= pdf.Pages.Count; i++)
                {
                    if (pagesIndex.Contains(i))
                    {
                        pageList.Add(pdf.Pages[i]);
                    }
                }
            }
            ChangeRotation(pageList, rotate, pageFinishedCallBack);

        }

        /// <summary>
        /// 旋转页面
        /// </summary>
        /// <param name="pdf"></param>
        /// <param name="memoryStream"></param>
        public void ChangeRotation(Aspose.Pdf.Document pdf, ref System.IO.MemoryStream memoryStream, Aspose.Pdf.Rotation rotate, List<int> pagesIndex = null, Action pageFinishedCallBack = null)
        {
            // Rotates a new document holding the source pages and saves it; if anything fails, the
            // source document is saved to the stream instead.
            try
            {
                Aspose.Pdf.Document copy = new Aspose.Pdf.Document();
                copy.Pages.Add(pdf.Pages);
                ChangeRotation(copy, rotate, pagesIndex, pageFinishedCallBack);
                copy.Save(memoryStream);
            }
            catch (Exception)
            {
                pdf.Save(memoryStream);
            }
        }


        /// <summary>
        /// 设置旋转角度
        /// </summary>
        public void ChangeRotation(List<Aspose.Pdf.Page> pages, Aspose.Pdf.Rotation rotate, Action pageFinishedCallBack = null)
        {
            // The rotation is set as an absolute value, not added to the page's current one, and
            // the callback fires once per page after it is set.
            foreach (var page in pages)
            {
                page.Rotate = rotate;
                if (pageFinishedCallBack != null)
                    pageFinishedCallBack();
            }
        }


        /// <summary>
        /// 异步转图片PDF
        /// </summary>
        public async Task<string> GetImagePDFAsync(Models.ItemInfomation itemInfo, string outputPath, int num = -1)
        {
            try
            {
                // Pages are rendered as PNG at quality 100 into a random temp folder and collected
                // in order, then combined into outputPath; num caps the page count, with -1
                // leaving only the item's MaxConvertPages limit.
                string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                if (!Directory.Exists(temp))
                    Directory.CreateDirectory(temp);
                List<string> fileList = new List<string>();
                GetImagePdfAsyncTaskCancel = new CancellationTokenSource();
                // The callback reads the property when it runs, so it cancels the source that
                // GetAllImageAsync creates after this registration.
                GetImagePdfAsyncTaskCancel.Token.Register(() => GetAllImageAsyncTaskCancel.Cancel());
                // The continuation runs after rendering ends; the stop check passed to Img2PDFNest
                // is true on cancellation or when the item is deleted or stopped.
                await GetAllImageAsync(itemInfo, temp, Enums.PicFormat.PNG, 100, (x) => fileList.Add(x), num).ContinueWith(task =>
                {
                    // A failed rendering is rethrown here, so no partial PDF is built.
                    task.GetAwaiter().GetResult();
                    Img2Pdf img2Pdf = new Img2Pdf();
                    img2Pdf.Img2PDFNest(fileList.ToArray(), outputPath, () => GetImagePdfAsyncTaskCancel.Token.IsCancellationRequested || itemInfo.Status == Enums.StatusType.Delete || itemInfo.Status == Enums.StatusType.Stop, false);
                }, GetImagePdfAsyncTaskCancel.Token).ConfigureAwait(false);
                // The temp images are removed only after the PDF has been written.
                Directory.Delete(temp, true);
                return outputPath;
            }
            catch (Exception)
            {
                // Errors are rethrown, so the returned value is always the output path.
                throw;
            }
            finally
            {
                FlushMemory();
            }
        }

        /// <summary>
        /// 异步把pdf转换成图片
        /// </summary>
        public async Task<string> GetAllImageAsync(Models.ItemInfomation itemInfo, string outputPath, Enums.PicFormat picFormat, int quality = 100, Action<string> action = null, int num = -1)
        {
            try
            {
                // A fresh source per call; GetImagePDFAsync's registration still reaches it
                // through the property.
                GetAllImageAsyncTaskCancel = new CancellationTokenSource();
                // The count is stored as returned, so TotalPages can be -1 or -2 when reading
                // fails.
                itemInfo.TotalPages = GetPageCount(itemInfo);
                Aspose.Pdf.Facades.PdfConverter pdfConverter = new Aspose.Pdf.Facades.PdfConverter();
                if (IsEncrypted(itemInfo))
                {
                    pdfConverter.Password = itemInfo.Password;
                }
                pdfConverter.BindPdf(itemInfo.SourceFilePath);
                pdfConverter.DoConvert();
                pdfConverter.CoordinateType = Aspose.Pdf.PageCoordinateType.CropBox;
                int pageNumber = 0;
                string ext = ".png";
                string lastFilePath = "";
                ImageFormat imageFormat = ImageFormat.Png;
                // Any other format value keeps the PNG defaults set above; TIF files get the .tiff
                // extension.
                switch (picFormat)
                {
                    case Enums.PicFormat.BMP:
                        ext = ".bmp";
                        imageFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                        break;
                    case Enums.PicFormat.PNG:
                        ext = ".png";
                        imageFormat = System.Drawing.Imaging.ImageFormat.Png;
                        break;
                    case Enums.PicFormat.JPG:
                        ext = ".jpg";
                        imageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                        break;
                    case Enums.PicFormat.TIF:
                        ext = ".tiff";
                        imageFormat = System.Drawing.Imaging.ImageFormat.Tiff;
                        break;
                }

                if (!Directory.Exists(outputPath))
                    Directory.CreateDirectory(outputPath);

                // If the token is already cancelled, the task never starts and the await throws,
                // which the catch logs and rethrows.
                await Task.Run(() =>
                {
                    while (pdfConverter.HasNextImage() && (!GetAllImageAsyncTaskCancel.Token.IsCancellationRequested))
                    {
                        // The limits are checked before each render, so at most the smaller of
                        // MaxConvertPages and num pages are written; for example num 3 with
                        // MaxConvertPages 10 writes 00001 to 00003, and MaxConvertPages 0 writes
                        // none.
                        if ((itemInfo.MaxConvertPages <= pageNumber) || (num != -1 && num <= pageNumber))
                        {
                            break;
                        }
                        // Five-digit zero padding keeps the files in page order when sorted by
                        // name, e.g. page 12 becomes 00012.png.
                        string fileName = Path.Combine(outputPath, string.Format("{0:D5}", ++pageNumber) + ext);
                        pdfConverter.GetNextImage(fileName, imageFormat, quality);
                        lastFilePath = fileName;
                        // The callback gets each path right after its image is written, on the
                        // worker thread.
                        action?.Invoke(lastFilePath);
                    }
                }, GetAllImageAsyncTaskCancel.Token).ConfigureAwait(false);
                pdfConverter.Close();
                return lastFilePath;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(Path.GetFileName(itemInfo.SourceFilePath) + ex.ToString(), false);
                // Failures are rethrown after logging, so the returned value is always the last
                // file path, which is empty when no page was rendered.
                throw;
            }
            finally
            {
                GC.Collect();
            }


        }




        /// <summary>
        /// Synchronous to picture
        /// </summary>
        /// <param name="pdf"></param>
        /// <param name="outputPath"></param>
        /// <param name="picFormat"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public List<string> GetAllImage(Aspose.Pdf.Document pdf, string outputPath, Enums.PicFormat picFormat, int quality = 100, Func<bool> stopFunc = null, Action<string> action = null, List<int> pages = null)
        {
            try
            {
                // Renders a document already in memory; pages holds 1-based page numbers, null for
                // all, and stopFunc is checked before each page. No catch is used, so errors reach
                // the caller after the finally block runs.
                PdfConverter pdfConverter = new PdfConverter();
                pdfConverter.BindPdf(pdf);
                pdfConverter.DoConvert();
                pdfConverter.CoordinateType = Aspose.Pdf.PageCoordinateType.CropBox;
                // i is the source page number of the next image and also advances for skipped
                // pages, so file names match page numbers; pages {2, 4} yield 00002 and 00004.
                int i = 1;
                string ext = ".png";
                List<string> result = new List<string>();
                ImageFormat imageFormat = System.Drawing.Imaging.ImageFormat.Png;
                switch (picFormat)
                {
                    case Common.Enums.PicFormat.BMP:
                        ext = ".bmp";
                        imageFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                        break;
                    case Common.Enums.PicFormat.PNG:
                        ext = ".png";
                        imageFormat = System.Drawing.Imaging.ImageFormat.Png;
                        break;
                    case Common.Enums.PicFormat.JPG:
                        ext = ".jpg";
                        imageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                        break;
                    case Common.Enums.PicFormat.TIF:
                        ext = ".tiff";
                        imageFormat = System.Drawing.Imaging.ImageFormat.Tiff;
                        break;
                }

                if (!Directory.Exists(outputPath))
                    Directory.CreateDirectory(outputPath);
                while (pdfConverter.HasNextImage())
                {
                    if (stopFunc != null && stopFunc())
                    {
                        break;
                    }
                    if (pages == null || pages.Contains(i))
                    {
                        string fileName = Path.Combine(outputPath, string.Format("{0:D5}", i++) + ext);
                        pdfConverter.GetNextImage(fileName, imageFormat, quality);
                        result.Add(fileName);
                        action?.Invoke(fileName);
                    }
                    else
                    {
                        // Unselected pages are still taken from the converter into a discarded
                        // stream, moving it on to the next page.
                        using (MemoryStream skipped = new MemoryStream())
                        {
                            pdfConverter.GetNextImage(skipped, imageFormat);
                        }
                        i++;
                    }
                }
                pdfConverter.Close();
                return result;
            }
            finally
            {
                GC.Collect();
            }
        }
    }
}
