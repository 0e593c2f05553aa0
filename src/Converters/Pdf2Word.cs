/*
 * Converts the selected pages of a PDF into one Word document, either by OCR of rendered page
 * images or by converting pages one at a time with Aspose.Pdf. In the second route pages are
 * gathered into batch files of 20 that Aspose.Words merges at the end, a batch that throws is
 * redone page by page, and page images larger than the Word page are shrunk to fit. The item's
 * Status is polled: Pause waits in place, Stop or Delete releases the source and deletes the
 * temporary folder without writing output. PersentValue advances as work proceeds and ends at
 * MaxConvertPages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using ValdeLia.Utility.General;
using Aspose.Pdf;
using Aspose.Pdf.Devices;
using Aspose.Pdf.Text;
using Aspose.Words;
using ValdeLia.Utility.SoftUtility;
using Aspose.Words.Drawing;
using Spire.Pdf.Graphics;
using Spire.Pdf;
using Shape = Aspose.Words.Drawing.Shape;
using saveFormat = Aspose.Words.SaveFormat;

namespace PDFConvert.Common.Converters
{
    public class Pdf2Word : PDFBase
    {
        /// <summary>
        /// Shared across calls; PdfToWord overwrites its Mode and Format before each conversion,
        /// and the per-page fallback receives this same instance.
        /// </summary>
        public DocSaveOptions DocumentSaveOptions { get; set; } = new DocSaveOptions();

        internal void FileToWord(Aspose.Pdf.Document pdf, ItemInfomation itemInfo)
        {
            PdfToWord(pdf, itemInfo);
        }

        /// <summary>
        /// Spire.Pdf route: each selected page is drawn as a template onto a new page of the same
        /// size with zero margins, and the result is saved as DOCX or DOC. Pagelist entries are
        /// treated as 1-based page numbers, and entries above the source page count are skipped.
        /// Any exception falls back to the Aspose route, which reopens the source and calls Init
        /// first.
        /// </summary>
        void PdfToWordBySpire(ItemInfomation itemInfo)
        {
            try
            {
                PdfDocument pdfDocumentSource = string.IsNullOrWhiteSpace(itemInfo.Password) ? new Spire.Pdf.PdfDocument(itemInfo.SourceFilePath) : new Spire.Pdf.PdfDocument(itemInfo.SourceFilePath, itemInfo.Password);
                PdfDocument pdfDocumentResult = new PdfDocument();

                foreach (var pIndex in itemInfo.Pagelist)
                {
                    if (pIndex <= pdfDocumentSource.Pages.Count && pIndex >= 0)
                    {
                        PdfPageBase batchPage = pdfDocumentResult.Pages.Add(pdfDocumentSource.Pages[pIndex - 1].Size, new PdfMargins(0));
                        pdfDocumentSource.Pages[pIndex - 1].CreateTemplate().Draw(batchPage, new System.Drawing.PointF(0, 0));
                    }
                }
                var filePath = GetFilePath(itemInfo);
                var format = SystemInfos.Singleton.IsOutNewDocument ? Spire.Pdf.FileFormat.DOCX : Spire.Pdf.FileFormat.DOC;
                pdfDocumentResult.SaveToFile(filePath, format);
                itemInfo.FileConvertPath = filePath;
                itemInfo.PersentValue = itemInfo.MaxConvertPages;
            }
            catch (System.Exception)
            {
                Aspose.Pdf.Document pdf = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password);
                Init(itemInfo, pdf);
                PdfToWord(pdf, itemInfo);
            }
        }

        /// <summary>
        /// Fallback for a batch that threw: writes each Pagelist position from start to end-1 to
        /// its own file named FileIndex_positionper.docx and returns the paths in page order. Each
        /// page goes through a memory stream into Aspose.Words and is saved as .docx; if that
        /// throws, Aspose.Pdf saves the page straight to .docx. On Stop or Delete it returns the
        /// paths made so far.
        /// </summary>
        List<string> ConvertByPerPage(Aspose.Pdf.Document pdf, DocSaveOptions docXOptions, ItemInfomation itemInfo, int start, int end)
        {
            var tempFolderPath = Path.Combine(Path.Combine(Path.GetTempPath(), SoftUtility.SoftInfo.SoftEngName), itemInfo.FileIndex.ToString());
            var docxFilePaths = new List<string>();
            Aspose.Pdf.Document a_doc = new Aspose.Pdf.Document();
            for (int i = start; i < end; i++)
            {
                if (itemInfo.Status == StatusType.Pause)
                {
                    // Stepping back retries the same page after the sleep.
                    i--;
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                else if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    // The caller then sees the stop status and cleans up.
                    a_doc.FreeMemory();
                    a_doc.Dispose();
                    return docxFilePaths;
                }

                string outFile = tempFolderPath + "\\" + itemInfo.FileIndex.ToString() + "_" + i.ToString() + "per.docx";
                var pageIndex = itemInfo.Pagelist[i];
                // The scratch document is reused, so it is emptied before each page to hold
                // exactly one.
                a_doc.Pages.Delete();
                Page docPage = pdf.Pages[pageIndex];
                a_doc.Pages.Add(docPage);
                var t_stream = new MemoryStream();
                try
                {

                    Aspose.Words.Document wordBatchDoc = new Aspose.Words.Document();
                    // 删除空行
                    wordBatchDoc.RemoveAllChildren();
                    a_doc.Save(t_stream, docXOptions);
                    Aspose.Words.Document wordSingleDoc = new Aspose.Words.Document(t_stream);
                    wordBatchDoc.AppendDocument(wordSingleDoc, ImportFormatMode.KeepSourceFormatting);
                    wordBatchDoc.Save(outFile, saveFormat.Docx);
                    continue;
                }
                catch
                {
                    a_doc.Save(outFile, Aspose.Pdf.SaveFormat.DocX);
                    continue;
                }
                finally
                {
                    // The finally runs after both continues, so each position gets a path even
                    // when the direct Aspose.Pdf save was used, and the stream and page memory are
                    // released every time.
                    t_stream.Flush();
                    t_stream.Close();
                    t_stream.Dispose();
                    docPage.FreeMemory();
                    docxFilePaths.Add(outFile);
                }
            }
            a_doc.FreeMemory();
            a_doc.Dispose();
            return docxFilePaths;
        }

        /// <summary>
        /// Works in batches of 20 Pagelist positions: each page is converted alone into a Word
        /// document, resized if its image is too large, and appended to a batch document saved in
        /// the temp folder; the batch files are merged once all are done. A batch that throws is
        /// redone with ConvertByPerPage, whose files take its place in the merge order. For
        /// example, 45 pages give ceil(45/20) = 3 batches (positions 0–19, 20–39, 40–44) and
        /// MaxConvertPages = 4, the extra step being the merge.
        /// </summary>
        void PdfToWord(Aspose.Pdf.Document pdf, ItemInfomation itemInfo)
        {
            var tempFolderPath = Path.Combine(Path.Combine(Path.GetTempPath(), SoftUtility.SoftInfo.SoftEngName), itemInfo.FileIndex.ToString());
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }
            DocumentSaveOptions.Mode = SystemInfos.Singleton.IsConvertOfEditMode ? Aspose.Pdf.DocSaveOptions.RecognitionMode.Flow : Aspose.Pdf.DocSaveOptions.RecognitionMode.Textbox;
            DocumentSaveOptions.Format = SystemInfos.Singleton.IsOutNewDocument ? Aspose.Pdf.DocSaveOptions.DocFormat.DocX : Aspose.Pdf.DocSaveOptions.DocFormat.Doc;
            var maxWordFile = (int)Math.Ceiling(itemInfo.Pagelist.Count * 1.0 / 20);
            itemInfo.MaxConvertPages = maxWordFile + 1;
            var docxFilePaths = new List<string>();
            for (int i = 1; i <= maxWordFile; i++)
            {
                string outFile = tempFolderPath + "\\" + itemInfo.FileIndex.ToString() + "_" + i.ToString() + SystemInfos.Singleton.GetDocumentExt();
                var toPageIndex = i * 20 > itemInfo.Pagelist.Count ? itemInfo.Pagelist.Count : i * 20;

                var fmPageIndex = (i - 1) * 20;
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                Aspose.Words.Document wordBatchDoc = new Aspose.Words.Document();
                // 删除空行
                wordBatchDoc.RemoveAllChildren();
                Aspose.Pdf.Document a_doc = new Aspose.Pdf.Document();
                try
                {
                    for (int itr = fmPageIndex; itr < toPageIndex; itr++)
                    {
                        var pageIndex = itemInfo.Pagelist[itr];
                        // Each page is saved on its own so its shape can be resized before it
                        // joins the batch; clearing keeps the scratch document at one page, which
                        // is why Pages[1] below is always this page.
                        a_doc.Pages.Delete();
                        Page docPage = pdf.Pages[pageIndex];
                        a_doc.Pages.Add(docPage);

                        using (var t_stream = new MemoryStream())
                        {
                            a_doc.Save(t_stream, DocumentSaveOptions);
                            Aspose.Words.Document wordSingleDoc = new Aspose.Words.Document(t_stream);
                            // Only the first shape found anywhere in the converted page is
                            // considered, searching all descendants.
                            Aspose.Words.Drawing.Shape shape = wordSingleDoc.GetChild(NodeType.Shape, 0, true) as Aspose.Words.Drawing.Shape;
                            PageSetup pageSetup = wordSingleDoc.Sections[0].PageSetup;
                            // 转的页面比设定的纸张要大，所以调整图像大小，使用图像在布局之后成为浮在文字下方图层
                            if (a_doc.Pages[1].MediaBox.Width > pageSetup.PageWidth || a_doc.Pages[1].MediaBox.Height > pageSetup.PageHeight)
                            {
                                if (shape != null && shape.HasImage)
                                {
                                    // The usable area is the page size less the margins on each
                                    // side; MediaBox and PageSetup are both measured in points.
                                    double pageHeight = pageSetup.PageHeight - pageSetup.TopMargin - pageSetup.BottomMargin;
                                    double pageWidth = pageSetup.PageWidth - pageSetup.LeftMargin - pageSetup.RightMargin;
                                    double imageHeight = a_doc.Pages[1].MediaBox.Height;
                                    double imageWidth = a_doc.Pages[1].MediaBox.Width;
                                    if (imageHeight < pageHeight && imageWidth < pageWidth)
                                    {
                                        pageHeight = imageHeight;
                                        pageWidth = imageWidth;
                                    }
                                    else
                                    {
                                        // Worked example: an 842 x 1191 page on a Word page whose
                                        // usable area is 451 x 698 gives ratios 0.536 and 0.586;
                                        // the smaller one keeps the aspect ratio, so the image
                                        // becomes about 451 x 638.
                                        var widthRatio = pageWidth / imageWidth;
                                        var heightRatio = pageHeight / imageHeight;
                                        var scale = Math.Min(widthRatio, heightRatio);
                                        pageHeight = imageHeight * scale;
                                        pageWidth = imageWidth * scale;
                                    }
                                    shape.Width = pageWidth;
                                    shape.Height = pageHeight;
                                    shape.BehindText = true;
                                }
                            }

                            // KeepSourceFormatting carries each page's own styles and section
                            // setup into the batch.
                            wordBatchDoc.AppendDocument(wordSingleDoc, ImportFormatMode.KeepSourceFormatting);
                            a_doc.FreeMemory();
                        }
                        docPage.FreeMemory();
                        // Checked after each page; the finally still disposes a_doc and advances
                        // progress on this return, and folder deletion errors are ignored.
                        if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                        {
                            pdf.FreeMemory();
                            pdf.Dispose();
                            try
                            {
                                Directory.Delete(tempFolderPath, true);
                            }
                            catch
                            {

                            }
                            return;
                        }
                    }
                    // A batch is saved only after every page in it has converted; an exception on
                    // any page drops the whole batch document, and the catch redoes the range page
                    // by page.
                    wordBatchDoc.Save(outFile, SystemInfos.Singleton.IsOutNewDocument ? saveFormat.Docx : saveFormat.Doc);

                    docxFilePaths.Add(outFile);
                    continue;
                }
                catch
                {
                    var pageFilePaths = ConvertByPerPage(pdf, DocumentSaveOptions, itemInfo, fmPageIndex, toPageIndex);
                    docxFilePaths.AddRange(pageFilePaths);
                    // ConvertByPerPage returns early on Stop or Delete without cleanup, so the
                    // status is checked again here to release the source and the folder.
                    if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                    {
                        pdf.FreeMemory();
                        pdf.Dispose();
                        try
                        {
                            Directory.Delete(tempFolderPath, true);
                        }
                        catch
                        {

                        }
                        return;
                    }
                    continue;
                }
                finally
                {
                    a_doc.Dispose();
                    base.FlushMemory();
                    // Runs for every batch, including early returns, so PersentValue rises by one
                    // per batch.
                    itemInfo.PersentValue++;
                }
            }
            // 处理内存显示问题
            pdf.FreeMemory();
            // The source is released before merging, since from here on only the temporary files
            // are read.
            pdf.Dispose();
            Aspose.Words.Document document = new Aspose.Words.Document();
            // Removing the default empty section means the output starts with the first appended
            // part rather than a blank page.
            document.RemoveAllChildren();
            for (int f = 0; f < docxFilePaths.Count; f++)
            {
                if (itemInfo.Status == StatusType.Pause)
                {
                    f--;
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                else if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    // Stopping during the merge writes no output; the source was already disposed
                    // above.
                    try
                    {
                        Directory.Delete(tempFolderPath, true);
                    }
                    catch
                    {

                    }
                    return;
                }
                var outFile = docxFilePaths[f];
                // Missing part files are skipped rather than failing the merge.
                if (File.Exists(outFile))
                {
                    Aspose.Words.Document partDoc = new Aspose.Words.Document(outFile);
                    document.AppendDocument(partDoc, ImportFormatMode.KeepSourceFormatting);
                }
            }
            var filePath = GetFilePath(itemInfo);
            // Aspose.Words picks the save format from the extension of the path returned by
            // GetFilePath.
            document.Save(filePath);
            itemInfo.FileConvertPath = filePath;
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            // Deletion errors are ignored so they cannot fail a conversion whose output is already
            // saved.
            try
            {
                Directory.Delete(tempFolderPath, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Renders each selected page to a 72 DPI PNG, hands it to the OCR utility, which writes a
        /// Word file, and appends that file to one document saved at the end. The temp folder gets
        /// a random 16-character name rather than the FileIndex. A page whose OCR call returns
        /// false contributes nothing, so the output can hold fewer pages than were selected.
        /// </summary>
        void FileToWordByOcr(Aspose.Pdf.Document pdf, ItemInfomation itemInfo)
        {
            var tempFolderPath = Path.Combine(Path.Combine(Path.GetTempPath(), SoftUtility.SoftInfo.SoftEngName), GeneralUtility.GetRandomString(16));
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }
            Aspose.Words.Document a_doc = new Aspose.Words.Document();
            a_doc.RemoveAllChildren();
            PngDevice pageDevice = new PngDevice(new Resolution(72));
            for (int i = 0; i < itemInfo.Pagelist.Count; i++)
            {
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                else if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    // 处理内存显示问题
                    pdf.FreeMemory();
                    pdf.Dispose();
                    try
                    {
                        Directory.Delete(tempFolderPath, true);
                    }
                    catch
                    {

                    }
                    return;
                }
                // Images are named by Pagelist position, so 0.png is the first selected page
                // whatever its page number.
                var pdfImage = Path.Combine(tempFolderPath, string.Format("{0}.png", i));
                pageDevice.Process(pdf.Pages[itemInfo.Pagelist[i]], pdfImage);
                // Each OCR result goes to a new timestamp-based file in the temp folder, so
                // results from different pages never share a name.
                var outFile = GeneralUtility.GetFilePathOfTimeStamp(SystemInfos.Singleton.GetDocumentExt(), tempFolderPath, 50, true);
                if (OcrToWordUtility.WriteToWordByBaiDuAndTesseract(pdfImage, outFile))
                {
                    Aspose.Words.Document pageDoc = new Aspose.Words.Document(outFile);
                    a_doc.AppendDocument(pageDoc, ImportFormatMode.KeepSourceFormatting);
                }
                itemInfo.PersentValue++;
            }
            pdf.Dispose();
            string filePath = GetFilePath(itemInfo);
            a_doc.Save(filePath);
            itemInfo.FileConvertPath = filePath;
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            try
            {
                Directory.Delete(tempFolderPath, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the source with the item's password and calls Init before choosing a route;
        /// IsConvertOfOcrMode sends it to the image-and-OCR route, otherwise the batched Aspose
        /// conversion runs. Each route disposes the document when it finishes or stops.
        /// </summary>
        protected override void Convert(ItemInfomation itemInfo)
        {
            var doc = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password);
            Init(itemInfo, doc);
            // 如果开启了OCR模式
            if (SystemInfos.Singleton.IsConvertOfOcrMode)
            {
                FileToWordByOcr(doc, itemInfo);
                return;
            }
            FileToWord(doc, itemInfo);
        }

        /// <summary>
        /// Items are converted one after another; an exception from one ends the loop.
        /// </summary>
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var itemInfo in itemInfos)
            {
                this.Convert(itemInfo);
            }
        }
    }
}
