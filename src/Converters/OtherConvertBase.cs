/*
 * Shared base for converters whose source is a Word, Excel or PowerPoint file. The file extension
 * picks a format, and that format selects both the page counter (Word2Pdf, Excel2Pdf or PPT2Pdf)
 * and the routine that renders the source into an Aspose.Pdf document in memory. Derived classes
 * call GetPDFDocument and pass the result on to a PDF-to-target converter. Excel workbooks are
 * exported one sheet at a time, and the Excel and PowerPoint routines check the item's status
 * while they work.
 */
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.IO;
using System.Threading;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// word/excel/ppt的导出基类
    /// </summary>
    public abstract class OtherConvertBase : ConversionCheck
    {
        /// <summary>
        /// 获取源文件页数
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            // Page counting is handed to the converter for the detected format; if none is chosen,
            // the count is 0.
            AbstractConvert convert = null;
            var format = GetConvertFormat(itemInfo);
            switch (format)
            {
                case ConvertFormat.Word2Pdf:
                    {
                        convert = new Word2Pdf();
                    }
                    break;
                case ConvertFormat.Excel2Pdf:
                    {
                        convert = new Excel2Pdf();
                    }
                    break;
                case ConvertFormat.PPT2Pdf:
                    {
                        convert = new PPT2Pdf();
                    }
                    break;
            }
            if (convert != null)
                return convert.GetPageCount(itemInfo);
            else
                return 0;
        }

        /// <summary>
        /// 获取PDF文档流
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        protected Aspose.Pdf.Document GetPDFDocument(ItemInfomation itemInfo)
        {
            var format = GetConvertFormat(itemInfo);
            Aspose.Pdf.Document document = null;
            switch (format)
            {
                case ConvertFormat.Word2Pdf:
                    {
                        document = DocToPDF(itemInfo);
                    }
                    break;
                case ConvertFormat.Excel2Pdf:
                    {
                        document = ExcelToPDF(itemInfo);
                    }
                    break;
                case ConvertFormat.PPT2Pdf:
                    {
                        document = PptToPDF(itemInfo);
                    }
                    break;
            }
            // InitPageList runs after the source has been rendered, for every format.
            InitPageList(itemInfo, true);
            return document;
        }

        /// <summary>
        /// 获取doc/docx/ppt/pptx/excel/xls/txt格式的原始文件的转换格式
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        private ConvertFormat GetConvertFormat(ItemInfomation itemInfo)
        {
            // The match ignores case and dots: "report.Xlsx" gives XLSX and so Excel2Pdf. Any
            // other extension, such as .txt or no extension at all, falls back to Word2Pdf, so
            // Aspose.Words is asked to open the file.
            var extension = Path.GetExtension(itemInfo.SourceFilePath);
            switch (extension.ToUpper().Replace(".", ""))
            {
                case "PPT":
                case "PPTX":
                    {
                        return ConvertFormat.PPT2Pdf;
                    }
                case "DOC":
                case "DOCX":
                    {
                        return ConvertFormat.Word2Pdf;
                    }
                case "XLS":
                case "XLSX":
                    {
                        return ConvertFormat.Excel2Pdf;
                    }
                default:
                    return ConvertFormat.Word2Pdf;
            }
        }

        /// <summary>
        /// 将ppt格式转为PDF
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        private Aspose.Pdf.Document PptToPDF(ItemInfomation itemInfo)
        {
            Aspose.Pdf.Document resultDocument = new Aspose.Pdf.Document();

            // The load options set the default regular and Asian fonts for the presentation.
            using (Aspose.Slides.Presentation presentation = new Aspose.Slides.Presentation(itemInfo.SourceFilePath, new Aspose.Slides.LoadOptions() { DefaultRegularFont = "Microsoft YaHei UI", DefaultAsianFont = "Microsoft YaHei UI" }))
            {
                // Status is checked once, after loading. Pause, Stop or Delete returns the result
                // document while it still has no pages.
                if (itemInfo.Status == StatusType.Pause) return resultDocument;
                if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop) return resultDocument;

                try
                {
                    // The whole presentation is exported to PDF in memory, and its pages are
                    // appended to the result document.
                    var stream = new MemoryStream();
                    presentation.Save(stream, Aspose.Slides.Export.SaveFormat.Pdf);
                    resultDocument.Pages.Add(new Aspose.Pdf.Document(stream).Pages);
                }
                catch
                {
                    // A presentation that cannot be exported fails the job.
                    throw;
                }
            }
            return resultDocument;
        }

        /// <summary>
        /// 将doc格式转为PDF
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        private Aspose.Pdf.Document DocToPDF(ItemInfomation itemInfo)
        {
            var document = new Aspose.Words.Document(itemInfo.SourceFilePath);

            // The export keeps JPEG images at quality 100, embeds all fonts, writes PDF 1.7 with
            // document structure and note hyperlinks, and leaves text uncompressed.
            var saveOption = new Aspose.Words.Saving.PdfSaveOptions()
            {
                JpegQuality = 100,
                SaveFormat = Aspose.Words.SaveFormat.Pdf,
                Compliance = Aspose.Words.Saving.PdfCompliance.Pdf17,
                CreateNoteHyperlinks = true,
                ExportDocumentStructure = true,
                FontEmbeddingMode = Aspose.Words.Saving.PdfFontEmbeddingMode.EmbedAll,
                ImageCompression = Aspose.Words.Saving.PdfImageCompression.Jpeg,
                TextCompression = Aspose.Words.Saving.PdfTextCompression.None
            };
            // The default style font is changed before the save so the export sees it.
            document.Styles.DefaultFont.Name = "Microsoft YaHei";
            var stream = new MemoryStream();
            document.Save(stream, saveOption);
            return new Aspose.Pdf.Document(stream);
        }


        /// <summary>
        /// 将Excel文档转为pdf
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        private Aspose.Pdf.Document ExcelToPDF(ItemInfomation itemInfo)
        {
            Aspose.Pdf.Document resultDocument = new Aspose.Pdf.Document();
            var workbook = new Aspose.Cells.Workbook(itemInfo.SourceFilePath);
            // Each exported sheet becomes one PDF page, with all its columns on that page.
            var options =  new Aspose.Cells.PdfSaveOptions(Aspose.Cells.SaveFormat.Pdf)
            {
                OnePagePerSheet = true,
                OptimizationType = Aspose.Cells.Rendering.PdfOptimizationType.Standard,
                AllColumnsInOnePagePerSheet  =true
            };
            workbook.DefaultStyle.Font.Name = "Microsoft YaHei";
            // Before the loop only the first sheet is visible, so that each save in the loop runs
            // with exactly one sheet visible.
            workbook.Worksheets[0].IsVisible = true;
            for (int i = 0; i < workbook.Worksheets.Count; i++)
            {
                if (i > 0)
                {
                    workbook.Worksheets[i].IsVisible = false;
                }
            }
            for (int i = 0; i < workbook.Worksheets.Count; i++)
            {
                // Pass i shows sheet i and hides sheet i-1. With three sheets, the saves run with
                // sheet 0, then 1, then 2 visible, and their pages are appended in that order.
                if (i > 0)
                {
                    workbook.Worksheets[i].IsVisible = true;
                    workbook.Worksheets[i-1].IsVisible = false;
                }
                MemoryStream memoryStream = null;
                // While the item is paused, i-- cancels the loop's increment, so the same sheet is
                // retried every 50 ms. Showing sheet i and hiding i-1 again on each retry leaves
                // the visibility unchanged.
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                else
                {
                    memoryStream = new MemoryStream();
                    workbook.Save(memoryStream, options);
                }
                if (memoryStream != null)
                {
                    resultDocument.Pages.Add(new Aspose.Pdf.Document(memoryStream).Pages);
                    memoryStream.Flush();
                }
            }
            // The workbook is released once every sheet has been exported. The visibility changes
            // are saved only to the memory streams, never back to the source file.
            workbook.Dispose();
            return resultDocument;
        }
    }
}
