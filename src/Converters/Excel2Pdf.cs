/*
 * Converts the selected worksheets of a workbook into one PDF. It hides every other sheet, renders
 * the workbook once per selected sheet and appends the resulting pages. Pagelist holds 1-based
 * sheet numbers, and after each render the visible sheet moves to the next selection. The loop
 * polls the item status: Delete or Stop abort without saving, and Pause waits in place. Without
 * full permissions the output is cut to three pages; then a watermark may be stamped and the
 * shared save routine writes the file.
 */
using System;
using System.IO;
using System.Threading;
using Aspose.Cells;
using Aspose.Pdf;
using PDFConvert.Common.Enums;

namespace PDFConvert.Common.Converters
{
    public class Excel2Pdf : ExcelBase
    {
        protected override void Convert(Models.ItemInfomation itemInfo)
        {
            Workbook excel = new Workbook(itemInfo.SourceFilePath);
            Init(itemInfo, excel);

            string saveFilePath = GetFilePath(itemInfo);
            Aspose.Pdf.Document pdf = new Aspose.Pdf.Document();
            Aspose.Cells.PdfSaveOptions saveOptions = new Aspose.Cells.PdfSaveOptions(Aspose.Cells.SaveFormat.Pdf);
            saveOptions.OnePagePerSheet = true;    //直接转换的方式，由于会忽略页面的限制，故需要拆分转换
            saveOptions.OptimizationType = Aspose.Cells.Rendering.PdfOptimizationType.Standard;
            saveOptions.AllColumnsInOnePagePerSheet = true;

            // With automatic pagination a sheet may span several PDF pages; otherwise each sheet
            // becomes a single page.
            if (Models.SystemInfos.Singleton.IsAutomaticallyPaginate)
            {
                saveOptions.OnePagePerSheet = false;
            }
            //将选择页之外的全部设置为不可见
            for (int i = 0; i < itemInfo.Pagelist.Count; i++)
            {
                excel.Worksheets[itemInfo.Pagelist[i] - 1].IsVisible = true;
            }
            if (itemInfo.Pagelist[0] > 1)
            {
                for (int i = 0; i < itemInfo.Pagelist[0] - 1; i++)
                {
                    excel.Worksheets[i].IsVisible = false;
                }
            }
            // The loop starts at index Pagelist[0], which is the sheet after the first selection,
            // and hides every later sheet, including the other selected ones. Only the first
            // selected sheet is then visible. Example: Pagelist {2,4} on five sheets hides indexes
            // 0, 2, 3 and 4, leaving sheet 2.
            for (int i = itemInfo.Pagelist[0]; i < excel.Worksheets.Count; i++)
            {
                excel.Worksheets[i].IsVisible = false;
            }

            //选择页包含不连续，需逐个Sheet转换
            for (int j = 0; j < itemInfo.Pagelist.Count; j++)
            {
                if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    // Delete or Stop releases both documents and returns before saving, so
                    // FileConvertPath is never set.
                    pdf.FreeMemory();
                    pdf.Dispose();
                    excel.Dispose();
                    return;
                }
                else if (itemInfo.Status == StatusType.Pause)
                {
                    // Decrementing j makes the next iteration revisit the same sheet after a 50 ms
                    // sleep, polling until the status changes.
                    j = j - 1;
                    Thread.Sleep(50);
                }
                else
                {
                    MemoryStream ms = new MemoryStream();
                    // Only the one visible sheet is rendered, so each pass yields that sheet's
                    // pages, which are appended to the combined document.
                    excel.Save(ms, saveOptions);
                    pdf.Pages.Add(new Aspose.Pdf.Document(ms).Pages);
                    ms.Flush();
                    //设置其他sheet为不可见
                    if (j < itemInfo.Pagelist.Count - 1)
                    {
                        // Shows the next selected sheet and hides the current one, so one sheet is
                        // visible for the next pass. With Pagelist {2,4}, after sheet 2 index 3 is
                        // shown and index 1 is hidden.
                        excel.Worksheets[itemInfo.Pagelist[j + 1] - 1].IsVisible = true;
                        excel.Worksheets[itemInfo.Pagelist[j] - 1].IsVisible = false;
                    }
                    // When IsImagesPDF is set, the last sheet adds no progress step; otherwise
                    // every rendered sheet increments PersentValue.
                    if (!Models.SystemInfos.Singleton.IsImagesPDF || itemInfo.Pagelist.Count - 1 != j)
                    {
                        itemInfo.PersentValue++;
                    }

                    if (!ValdeLia.Utility.SoftUtility.SoftUtility.SoftInfo.AllPermissions)
                    {
                        if (pdf.Pages.Count > 3)
                        {
                            // Pages above three are deleted from the end, using 1-based page
                            // numbers: a five-page result loses pages 5 and 4. The break then
                            // stops rendering any further sheets.
                            for (int i = pdf.Pages.Count; i > 3; i--)
                            {
                                pdf.Pages.Delete(i);
                            }
                            break;
                        }
                    }
                }
            }

            AddStamp(pdf);

            Models.SystemInfos.Singleton.SavePDFOrImagesPDF(itemInfo, saveFilePath, pdf);

            // Progress is forced to MaxConvertPages regardless of how many sheets were counted.
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            pdf.FreeMemory();
            pdf.Dispose();
            excel.Dispose();
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            itemInfo.FileConvertPath = saveFilePath;
        }

        /// <summary>
        /// An exception from one item propagates out of this loop, and the later items are not
        /// converted.
        /// </summary>
        protected override void Convert(Models.ItemInfomation[] itemInfos)
        {
            foreach (Models.ItemInfomation itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }
    }
}
