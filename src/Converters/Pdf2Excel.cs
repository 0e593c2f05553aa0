/*
 * Converts a PDF into an Excel workbook using one of two libraries. Convert either opens the file
 * with Aspose.Pdf and passes it to ConvertLessThan50 or ConvertMoreThan50 by page count, or
 * renders the selected pages through Spire and falls back to that Aspose path if Spire throws. The
 * Aspose routines save each selected page as a one-page PDF to XLSX in memory and copy its first
 * sheet into an output workbook. Between pages they check itemInfo.Status for pause, stop and
 * delete. The long-document routine first writes 50-page batch workbooks to a temp folder and then
 * merges them, adding half a page of progress in each pass.
 */
using Aspose.Cells;
using Aspose.Pdf;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using System;
using System.Drawing;
using System.IO;

namespace PDFConvert.Common.Converters
{
    public class Pdf2Excel : PDFBase
    {
        /// <summary>
        /// 转换单个PDF文件
        /// </summary>
        protected override void Convert(ItemInfomation itemInfo)
        {
            // Edit mode always uses the Aspose converters: documents of up to 50 pages in total
            // are built into one workbook directly, and longer ones go through batch files on
            // disk.
            if (SystemInfos.Singleton.IsConvertOfEditMode)
            {
                Document pdf = new Document(itemInfo.SourceFilePath, itemInfo.Password);
                Init(itemInfo, pdf);
                if (itemInfo.TotalPages <= 50)
                    ConvertLessThan50(pdf, itemInfo);
                else
                    ConvertMoreThan50(pdf, itemInfo);
            }
            else
            {
                InitPageList(itemInfo, true, false);
                PdfToExcelBySpire(itemInfo);
            }
        }

        /// <summary>
        /// 转换多个PDF文件
        /// </summary>
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            // Items are converted one after another on the calling thread, so an exception from
            // one item stops the items after it.
            foreach (ItemInfomation itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }

        /// <summary>
        /// 使用Spire进行转换
        /// </summary>
        /// <param name="itemInfo"></param>
        private void PdfToExcelBySpire(ItemInfomation itemInfo)
        {
            try
            {
                // The password overload is used only when a non-blank password is set.
                PdfDocument pdf = string.IsNullOrWhiteSpace(itemInfo.Password) ? new PdfDocument(itemInfo.SourceFilePath) : new PdfDocument(itemInfo.SourceFilePath, itemInfo.Password);
                PdfDocument result = new PdfDocument();
                // Pagelist holds page numbers counted from 1, as the Aspose paths index Pages with
                // them directly, so Spire's zero-based collection is read at pageIndex - 1;
                // numbers above the page count are skipped.
                foreach (int pageIndex in itemInfo.Pagelist)
                {
                    if (pageIndex <= pdf.Pages.Count && pageIndex >= 0)
                    {
                        // Each kept page is drawn as a template onto a new page of the same size
                        // with zero margins, so the result holds only the selected pages, in list
                        // order.
                        PdfPageBase page = result.Pages.Add(pdf.Pages[pageIndex - 1].Size, new PdfMargins(0.0f));
                        pdf.Pages[pageIndex - 1].CreateTemplate().Draw(page, new PointF(0, 0));
                    }
                }
                string filePath = GetFilePath(itemInfo);
                // Spire writes the assembled document as one XLSX, so progress jumps straight to
                // MaxConvertPages with no per-page steps.
                result.SaveToFile(filePath, Spire.Pdf.FileFormat.XLSX);
                itemInfo.FileConvertPath = filePath;
                itemInfo.PersentValue = itemInfo.MaxConvertPages;
            }
            catch (Exception)
            {
                // Any failure in the Spire path, whether in opening, copying or saving, retries
                // the whole item with the Aspose converters and the same 50-page split.
                Document pdfToConvert = new Document(itemInfo.SourceFilePath, itemInfo.Password);
                Init(itemInfo, pdfToConvert);
                if (itemInfo.TotalPages <= 50)
                    ConvertLessThan50(pdfToConvert, itemInfo);
                else
                    ConvertMoreThan50(pdfToConvert, itemInfo);
            }
        }

        /// <summary>
        /// 少于50页的处理逻辑
        /// </summary>
        internal void ConvertLessThan50(Document pdf, ItemInfomation itemInfo)
        {
            //Excel存储配置：所有页面对应同一工作簿，页面数据同行显示
            ExcelSaveOptions excelSaveOptions = new ExcelSaveOptions
            {
                UniformWorksheets = true,
                MinimizeTheNumberOfWorksheets = false,
            };
            //最终要生成的Excel文件
            Aspose.Cells.Workbook file = new Aspose.Cells.Workbook();
            // The default sheet is removed so sheet positions match loop positions: the sheet for
            // Pagelist[i] must land at index i for the copy below.
            file.Worksheets.Clear();
            file.DefaultStyle.Font.Name = "Microsoft YaHei";
            for (int i = 0; i < itemInfo.Pagelist.Count; i++)
            {
                int pageIndex = itemInfo.Pagelist[i];
                //Excel工作簿对象
                Aspose.Cells.Workbook excel = null;
                // While paused, the index is stepped back and the loop sleeps 50 ms, so the same
                // page is tried again until the status changes.
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                //用于导出每个文件内容的PDF文件
                Document pdfOfConvert = new Document();
                //内存流
                MemoryStream mstream = new MemoryStream();
                //要添加的页
                Page page = pdf.Pages[pageIndex];
                // The page goes into a fresh document so Aspose saves it alone, giving a workbook
                // whose first sheet holds just that page.
                pdfOfConvert.Pages.Add(page);
                //使用try{}catch{}而不是先判断后操作，因为如果分开判断，无法确保判断后到操作前，源文件没有变动
                try
                {
                    ReplaceMissingFonts(pdfOfConvert);
                    pdfOfConvert.Save(mstream, excelSaveOptions);
                    excel = new Aspose.Cells.Workbook(mstream);
                    excel.DefaultStyle.Font.Name = "Microsoft YaHei";
                }
                catch
                {
                    // A failed page gets a placeholder sheet named after its position, which keeps
                    // later sheets aligned: for Pagelist [3, 5, 7] with page 5 failing at i = 1,
                    // the count 1 is below 2, sheet "2" is added, and page 7 then lands at index
                    // 2.
                    if (file.Worksheets.Count < i + 1)
                    {
                        file.Worksheets.Add((i + 1).ToString());
                    }
                }
                page.FreeMemory();
                page.Dispose();
                pdfOfConvert.FreeMemory();
                pdfOfConvert.Dispose();
                mstream.Close();
                mstream.Dispose();
                // Stop or delete ends the item before anything is saved, so no output file is
                // written and FileConvertPath is not set.
                if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    pdf.FreeMemory();
                    pdf.Dispose();
                    return;
                }
                if (excel != null)
                {
                    // The new sheet is named after the page number; the sheet count equals i at
                    // this point, so the sheet sits at index i, where the copy writes.
                    file.Worksheets.Add(pageIndex.ToString());
                    file.Worksheets[i].Copy(excel.Worksheets[0]);
                    excel.Dispose();
                    // Progress rises by one for each page that converted; failed pages add nothing
                    // here, and the total is set to MaxConvertPages after saving.
                    itemInfo.PersentValue++;
                }
            }

            // With no sheets, as with an empty page list, one sheet named "1" is added so the
            // saved workbook is not empty.
            if (file.Worksheets.Count <= 0)
            {
                file.Worksheets.Add("1");
            }
            pdf.FreeMemory();
            pdf.Dispose();
            //获取应该存储到的文件名
            string filePath = GetFilePath(itemInfo);
            // SaveFormat.Auto lets Aspose.Cells choose the format from the extension of the path
            // GetFilePath returns.
            file.Save(filePath, Aspose.Cells.SaveFormat.Auto);
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            itemInfo.FileConvertPath = filePath;
        }

        /// <summary>
        /// 大于50页的处理逻辑
        /// </summary>
        internal void ConvertMoreThan50(Document pdf, ItemInfomation itemInfo)
        {
            //Excel存储配置：所有页面对应同一工作簿，页面数据同行显示
            ExcelSaveOptions excelSaveOptions = new ExcelSaveOptions
            {
                UniformWorksheets = true,
                MinimizeTheNumberOfWorksheets = false
            };

            //计算需要分隔多少个xlsx文件
            int groupCount = (int)Math.Ceiling(itemInfo.Pagelist.Count / 50d);
            //获取用于存储结果的临时文件夹路径
            string tempFolderPath = Path.Combine(Path.GetTempPath(), ValdeLia.Utility.SoftUtility.SoftUtility.SoftInfo.SoftEngName);
            // The random prefix keeps this call's batch files apart from any other conversion in
            // the same temp folder; batch k is written as prefix + k + the document extension.
            string fileNamePrefix = "temp" + Guid.NewGuid().ToString("N") + "_";
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }
            // Each batch covers 50 list positions: for 120 selected pages groupCount is 3, and
            // batch 3 runs from startIndex 100 to endIndex 120 because endIndex is capped at the
            // list count.
            for (int index = 1; index <= groupCount; index++)
            {
                Aspose.Cells.Workbook xlsx = new Aspose.Cells.Workbook();
                xlsx.Worksheets.Clear();
                xlsx.DefaultStyle.Font.Name = "Microsoft YaHei";
                // One file stream per batch stays open for the whole batch and receives the batch
                // workbook once its pages are done.
                FileStream stream = new FileStream(Path.Combine(tempFolderPath, fileNamePrefix + index.ToString() + SystemInfos.Singleton.GetDocumentExt()), FileMode.OpenOrCreate,
                    FileAccess.ReadWrite);
                //转换单文件部分。每为一组进行一次转换
                //起始index=每组单位*当前是第几组减一
                int startIndex = (index - 1) * 50;
                //结束的值=每组单位*当前是第几组所得值和整个文件页数的较小值
                int endIndex = index * 50 > itemInfo.Pagelist.Count ? itemInfo.Pagelist.Count : index * 50;
                for (int i = startIndex; i < endIndex; i++)
                {
                    Aspose.Cells.Worksheet worksheet = null;
                    Aspose.Cells.Workbook tempworkbook = null;
                    //如果要求删除或者停止，则直接退出并返回错误
                    if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                    {
                        // Stopping mid-batch deletes the earlier batch files and this partly
                        // written one.
                        stream.Close();
                        stream.Dispose();
                        xlsx.Dispose();
                        pdf.FreeMemory();
                        pdf.Dispose();
                        for (int k = 1; k <= index; k++)
                            File.Delete(Path.Combine(tempFolderPath, fileNamePrefix + k.ToString() + SystemInfos.Singleton.GetDocumentExt()));

                        FlushMemory();
                        return;
                    }
                    //如果要求暂停，暂停等待
                    else if (itemInfo.Status == StatusType.Pause)
                    {
                        // A pause noticed before conversion steps back and sleeps 50 ms, so this
                        // position is tried again.
                        i--;
                        System.Threading.Thread.Sleep(50);
                        continue;
                    }
                    //用于导出每个文件内容的PDF文件
                    Document pdfOfConvert = new Document();
                    //内存流
                    MemoryStream mstream = new MemoryStream();
                    //要添加的页
                    Page page = pdf.Pages[itemInfo.Pagelist[i]];
                    //使用try{}catch{}而不是先判断后操作，因为如果分开判断，无法确保判断后到操作前，源文件没有变动
                    try
                    {
                        pdfOfConvert.Pages.Add(page);
                        pdfOfConvert.Save(mstream, excelSaveOptions);
                        tempworkbook = new Aspose.Cells.Workbook(mstream);
                        worksheet = tempworkbook.Worksheets[0];
                    }
                    catch
                    {
                        // A failed page gets a blank sheet, named after its page number, in a
                        // throwaway workbook, which is then copied like a converted one, so the
                        // batch keeps one sheet per list position.
                        if (xlsx.Worksheets.Count < i - startIndex + 1)
                        {
                            tempworkbook = new Aspose.Cells.Workbook();
                            worksheet = tempworkbook.Worksheets.Add(itemInfo.Pagelist[i].ToString());
                        }
                    }
                    page.FreeMemory();
                    page.Dispose();
                    pdfOfConvert.FreeMemory();
                    pdfOfConvert.Dispose();
                    mstream.Close();
                    mstream.Dispose();
                    //如果要求暂停，暂停等待
                    if (itemInfo.Status == StatusType.Pause)
                    {
                        // A pause noticed after conversion drops this page's result, removes any
                        // sheet with its name and steps back, so the page is converted again once
                        // the pause ends.
                        xlsx.Worksheets.RemoveAt(itemInfo.Pagelist[i].ToString());
                        i--;
                        System.Threading.Thread.Sleep(50);
                    }
                    else if (worksheet != null)
                    {
                        xlsx.Worksheets.Add(itemInfo.Pagelist[i].ToString());
                        // The sheet index is the position within the batch: in batch 2, with
                        // startIndex 50, list position 57 writes sheet 7.
                        xlsx.Worksheets[i - ((index - 1) * 50)].Copy(worksheet);
                        tempworkbook.Dispose();
                        // Each page adds half a step here and half in the merge pass, so a page
                        // that goes through both passes adds 1 to PersentValue.
                        itemInfo.PersentValue += 0.5;
                    }
                }
                // The batch is saved and its stream closed before the next batch starts, so only
                // one batch workbook is built at a time.
                xlsx.Save(stream, Aspose.Cells.SaveFormat.Auto);
                stream.Close();
                stream.Dispose();
                FlushMemory();
            }

            Aspose.Cells.Workbook file = new Aspose.Cells.Workbook();
            file.Worksheets.Clear();
            file.DefaultStyle.Font.Name = "Microsoft YaHei";
            // The merge pass reopens the batches in order, so sheets appear in Pagelist order
            // across all batches.
            for (int index = 1; index <= groupCount; index++)
            {
                //转换成导出文件部分
                string inPath = Path.Combine(tempFolderPath, fileNamePrefix + index.ToString() + SystemInfos.Singleton.GetDocumentExt());
                FileStream stream = new FileStream(inPath, FileMode.Open, FileAccess.Read);
                var xlsx = new Aspose.Cells.Workbook(stream);
                for (int i = 0; i < xlsx.Worksheets.Count; i++)
                {
                    //如果要求删除或者停止，则直接退出并返回错误
                    if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                    {
                        pdf.FreeMemory();
                        pdf.Dispose();
                        file.Dispose();
                        stream.Close();
                        xlsx.Dispose();
                        for (int k = index; k <= groupCount; k++)
                            File.Delete(Path.Combine(tempFolderPath, fileNamePrefix + k.ToString() + SystemInfos.Singleton.GetDocumentExt()));
                        return;
                    }
                    //如果要求暂停，暂停等待
                    else if (itemInfo.Status == StatusType.Pause)
                    {
                        // A pause during merging steps back and sleeps 50 ms, so the same sheet is
                        // copied once the pause ends.
                        i--;
                        System.Threading.Thread.Sleep(50);
                        continue;
                    }
                    string sheetName = xlsx.Worksheets[i].Name;
                    file.Worksheets.Add(sheetName);
                    // Sheets are added and copied by name, so the merged workbook keeps the
                    // page-number names given in the batch pass.
                    file.Worksheets[sheetName].Copy(xlsx.Worksheets[i]);
                    itemInfo.PersentValue += 0.5;
                }
                stream.Close();
                stream.Dispose();
                xlsx.Dispose();

                // A batch file is deleted once all its sheets are merged; a stop during merging
                // deletes it and the batches not merged yet.
                if (File.Exists(inPath))
                {
                    File.Delete(inPath);
                }
            }
            pdf.FreeMemory();
            pdf.Dispose();

            //当输出结果中没有任何Sheet时，手动添加一个Sheet
            if (file.Worksheets.Count <= 0)
            {
                // As in the short path, a workbook left with no sheets gets one named "1" before
                // saving.
                file.Worksheets.Add("1");
            }

            //获取应该存储到的文件名
            string filePath = GetFilePath(itemInfo);
            file.Save(filePath, Aspose.Cells.SaveFormat.Auto);
            file.Dispose();

            itemInfo.FileConvertPath = filePath;
            // Progress is set to the maximum at the end, whatever the half-steps added up to.
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
        }
    }
}
