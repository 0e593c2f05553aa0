/*
 * Converts a presentation to one PDF, one listed slide at a time. After Init, each slide number in
 * the item's Pagelist is saved alone into a memory stream as PDF, and its pages are appended to a
 * single Aspose.Pdf document. The result is then stamped and saved through SystemInfos. The item's
 * Status is polled on each pass: Pause waits, while Delete or Stop frees everything and returns
 * without saving or setting FileConvertPath.
 */
using Aspose.Pdf;
using Aspose.Slides;
using Aspose.Slides.Export;
using PDFConvert.Common.Models;
using System;
using System.IO;
using System.Threading;
using Document = Aspose.Pdf.Document;
using Page = Aspose.Pdf.Page;
using Presentation = Aspose.Slides.Presentation;
using LoadOptions = Aspose.Slides.LoadOptions;
using LoadFormat = Aspose.Slides.LoadFormat;
using SaveFormat = Aspose.Slides.Export.SaveFormat;
namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// ppt转pdf
    /// </summary>
    public class PPT2Pdf : PPTBase
    {

        protected override void Convert(ItemInfomation itemInfo)
        {
            var saveFilePath = GetFilePath(itemInfo);
            var loadOptions = new LoadOptions(LoadFormat.Auto)
            {
                DefaultRegularFont = "Microsoft YaHei UI",
                DefaultAsianFont = "Microsoft YaHei UI"
            };
            var ppt = new Presentation(itemInfo.SourceFilePath, loadOptions);
            Init(itemInfo, ppt);
            var pdfDoc = new Document();
            for (var i = 0; i < itemInfo.Pagelist.Count; i++)
            {
                PageCollection pageCollection = null;
                if (itemInfo.Status == Enums.StatusType.Pause)
                {
                    // Stepping i back before continue keeps the loop on the same slide, so a
                    // paused item waits in 50 ms steps until its status changes.
                    i--;
                    Thread.Sleep(50);
                    continue;
                }
                try
                {
                    var ms = new MemoryStream();
                    ppt.Save(ms, new[] { itemInfo.Pagelist[i] }, SaveFormat.Pdf);
                    var doc = new Document(ms);
                    pageCollection = doc.Pages;
                }
                catch
                {
                    var doc = new Document();
                    doc.Pages.Add();
                    pageCollection = doc.Pages;
                }
                if (pageCollection != null)
                {
                    pdfDoc.Pages.Add(pageCollection);
                    // Progress goes up by one per slide, except for the last slide when
                    // IsImagesPDF is set.
                    if (!(SystemInfos.Singleton.IsImagesPDF && itemInfo.Pagelist.Count - 1 == i))
                        itemInfo.PersentValue++;
                }
                if (itemInfo.Status == Enums.StatusType.Delete || itemInfo.Status == Enums.StatusType.Stop)
                {
                    pdfDoc.FreeMemory();
                    pdfDoc.Dispose();
                    ppt.Dispose();
                    return;
                }
            }
            ppt.Dispose();

            itemInfo.FileConvertPath = saveFilePath;
            AddStamp(pdfDoc, null);
            SystemInfos.Singleton.SavePDFOrImagesPDF(itemInfo, saveFilePath, pdfDoc);//生成pdf
            pdfDoc.FreeMemory();
            pdfDoc.Dispose();
            // Progress is set to the full count once saving returns.
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
        }

        /// <summary>
        /// Items are converted in turn, each with its own pause and stop checks.
        /// </summary>
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var item in itemInfos)
            {
                Convert(item);
            }
        }
    }
}
