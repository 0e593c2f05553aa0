/*
 * Converts the selected pages of a PDF into one HTML file. Convert opens the document, calls Init
 * and passes it to FileToHTML. FileToHTML copies each page in Pagelist into a new document, checks
 * itemInfo.Status between pages, and saves that document as HTML at the path GetFilePath returns.
 */
using Aspose.Pdf;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;

using System;
using System.Threading;

namespace PDFConvert.Common.Converters
{
    public class Pdf2Html : PDFBase
    {
        internal void FileToHTML(Document pdf, ItemInfomation itemInfo)
        {
            //获取应该存储到的文件名
            string filePath = GetFilePath(itemInfo);
            //初始化文件转换的对象
            Document convert = new Document();
            for (int i = 0; i < itemInfo.Pagelist.Count; i++)
            {
                Page page = null;
                // While paused, the index is stepped back and the loop sleeps 50 ms, so the same
                // page is tried again until the status changes.
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    Thread.Sleep(50);
                    continue;
                }
                else
                {

                    int pageIndex = itemInfo.Pagelist[i];
                    page = pdf.Pages[pageIndex];
                    if (page != null)
                    {
                        convert.Pages.Add(page);
                        // Progress stops one short of MaxConvertPages while pages are copied,
                        // leaving the last step for after the HTML save.
                        if (itemInfo.PersentValue < itemInfo.MaxConvertPages - 1)
                            itemInfo.PersentValue++;
                    }

                    // Stop or delete releases both documents and returns before saving, so no HTML
                    // file is written and FileConvertPath is not set.
                    if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                    {
                        pdf.FreeMemory();
                        pdf.Dispose();

                        convert.FreeMemory();
                        convert.Dispose();
                        return;
                    }
                }
                if (itemInfo.Status == StatusType.Stop)
                {
                    pdf.FreeMemory();
                    pdf.Dispose();

                    convert.FreeMemory();
                    convert.Dispose();
                    return;
                }
            }
            // All selected pages go into one document, so a single HTML export is written, not one
            // per page.
            convert.Save(filePath, SaveFormat.Html);

            //清空内容
            convert.FreeMemory();
            convert.Dispose();
            pdf.FreeMemory();
            pdf.Dispose();
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            itemInfo.FileConvertPath = filePath;
        }

        /// <summary>
        /// 转换单个PDF文件
        /// </summary>
        protected override void Convert(ItemInfomation itemInfo)
        {
            // The opened document is disposed inside FileToHTML, and here too if an exception ends it.
            using (Document pdf = new Document(itemInfo.SourceFilePath, itemInfo.Password))
            {
                Init(itemInfo, pdf);
                FileToHTML(pdf, itemInfo);
            }
        }

        /// <summary>
        /// 转换多个PDF文件
        /// </summary>
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (ItemInfomation itemInfo in itemInfos)
            {
                // Each item opens and disposes its own document, so items do not share state here.
                Convert(itemInfo);
            }
        }
    }
}
