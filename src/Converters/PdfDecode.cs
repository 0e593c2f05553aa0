/*
 * Writes a copy of the source without encryption: the file is opened with the item's password and
 * decrypted, and the selected pages are added in order to a new document, which is stamped and
 * saved through SystemInfos. A pause retries the same page every 50 ms, and a stop or delete frees
 * both documents and returns without saving.
 */
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System.Threading;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// 解密PDF
    /// </summary>
    public class PdfDecode : PDFBase
    {
        protected override void Convert(ItemInfomation itemInfo)
        {
            string saveFilePath = GetFilePath(itemInfo);
            Aspose.Pdf.Document pdf = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password);
            Init(itemInfo, pdf);
            this.InitPageList(itemInfo, true, true);
            pdf.Decrypt();
            Aspose.Pdf.Document saveDocument = new Aspose.Pdf.Document();
            for (int i = 0; i < itemInfo.Pagelist.Count; i++)
            {
                Aspose.Pdf.Page page = null;
                int pageIndex = itemInfo.Pagelist[i];
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    Thread.Sleep(50);
                    continue;
                }
                page = pdf.Pages[pageIndex];
                if (page != null)
                {
                    saveDocument.Pages.Add(page);
                    // The last page adds no step, so progress reaches MaxConvertPages only once
                    // the file is saved.
                    if (i != itemInfo.Pagelist.Count - 1)
                    {
                        itemInfo.PersentValue++;
                    }
                }
                // The stop check follows the page add, so a stop during the last page still
                // returns without saving.
                if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    pdf.FreeMemory();
                    pdf.Dispose();
                    saveDocument.FreeMemory();
                    saveDocument.Dispose();
                    return;
                }
            }
            itemInfo.FileConvertPath = saveFilePath;
            AddStamp(saveDocument, null);
            SystemInfos.Singleton.SavePDFOrImagesPDF(itemInfo, saveFilePath, saveDocument);
            saveDocument.FreeMemory();
            saveDocument.Dispose();
            pdf.FreeMemory();
            pdf.Dispose();
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
        }

        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }
    }
}
