/*
 * Extracts the plain text of the selected pages with TextAbsorber, in Pagelist order, and appends
 * it to the output file one page at a time. Pause waits in place, Stop or Delete ends after the
 * current page, and PersentValue rises by one per page before being set to MaxConvertPages.
 */
using Aspose.Pdf.Text;
using ValdeLia.Utility.General;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Text;

namespace PDFConvert.Common.Converters
{
    public class Pdf2Txt : PDFBase
    {
        internal void FileToTXT(Aspose.Pdf.Document pdf, ItemInfomation itemInfo)
        {
            var filePath = GetFilePath(itemInfo);

            // Creates or empties the output so the appends below start from nothing; with an empty
            // selection the result is an empty file.
            System.IO.File.WriteAllText(filePath, "");

            for (int i = 0; i < itemInfo.Pagelist.Count; i++)
            {
                StringBuilder output = new StringBuilder("");
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                var pageIndex = itemInfo.Pagelist[i];

                TextAbsorber absorber = new TextAbsorber();

                pdf.Pages[pageIndex].Accept(absorber);

                output.Append(absorber.Text);

                // Page texts are appended back to back with no separator added here; a page
                // without text adds nothing.
                if (!string.IsNullOrEmpty(output.ToString()))
                {
                    System.IO.File.AppendAllText(filePath, output.ToString());
                }

                // Checked after the page's text is written, so the page in progress stays in the
                // file and FileConvertPath is left unset.
                if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    pdf.FreeMemory();
                    pdf.Dispose();
                    return;
                }
                itemInfo.PersentValue++;
            }
            // 处理内存显示问题
            pdf.FreeMemory();
            pdf.Dispose();
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            itemInfo.FileConvertPath = filePath;
        }

        protected override void Convert(ItemInfomation itemInfo)
        {
            // The using block disposes the document once FileToTXT returns.
            using (var doc = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password))
            {
                Init(itemInfo, doc);
                FileToTXT(doc, itemInfo);
            }
        }
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var itemInfo in itemInfos)
            {
                this.Convert(itemInfo);
            }
        }
    }
}
