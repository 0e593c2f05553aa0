/*
 * Re-saves a PDF with a password: the source is opened with the item's password and decrypted, and
 * the selected pages are copied in order into a new document, which is stamped and saved to a temp
 * file through SystemInfos, then reopened, encrypted and written to the target path. A pause
 * retries the same page every 50 ms, and progress advances once per page except the last.
 */
using Aspose.Pdf.Facades;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.IO;
using System.Threading;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// 为PDF文件加密
    /// </summary>
    public class PdfEncrypt : PDFBase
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
                    if (i != itemInfo.Pagelist.Count - 1)
                    {
                        itemInfo.PersentValue++;
                    }
                }
                // A stop or delete frees both documents and returns before any file is written.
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
            // The temp result is reopened so encryption applies to the document as SystemInfos
            // saved it; the temp file is deleted after the encrypted save.
            string tempPath = Path.GetTempFileName();
            SystemInfos.Singleton.SavePDFOrImagesPDF(itemInfo, tempPath, saveDocument);
            saveDocument.FreeMemory();
            saveDocument.Dispose();
            saveDocument = new Aspose.Pdf.Document(tempPath);
            // OwnPassword serves as both user and owner password, with every privilege forbidden
            // and AES-128 encryption.
            saveDocument.Encrypt(itemInfo.OwnPassword, itemInfo.OwnPassword, DocumentPrivilege.ForbidAll, Aspose.Pdf.CryptoAlgorithm.AESx128, true);
            saveDocument.Save(saveFilePath);
            saveDocument.FreeMemory();
            saveDocument.Dispose();
            File.Delete(tempPath);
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
