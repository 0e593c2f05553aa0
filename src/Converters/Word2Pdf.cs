/*
 * Converts a Word document to PDF. The document is loaded, set up by Init, appended into an
 * emptied new document, saved as PDF into memory with all fonts embedded, and reopened with
 * Aspose.Pdf. Pages not in the item's Pagelist are deleted unless PageRangeSave is "全部", and the
 * result is stamped and saved through SystemInfos. Progress moves to a sixth of MaxConvertPages
 * after appending, a third after the memory save, and the full count at the end.
 */
using Aspose.Words;
using Aspose.Words.Saving;
using PDFConvert.Common.Models;
using System;
using System.IO;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// word转PDF
    /// </summary>
    public class Word2Pdf : WordBase
    {
        protected override void Convert(ItemInfomation itemInfo)
        {
            var saveFilePath = GetFilePath(itemInfo);
            var doc = new Document(itemInfo.SourceFilePath);
            //水印设置
            Init(itemInfo, doc);

            //生成一个pdf
            var saveOptions = new PdfSaveOptions
            {
                JpegQuality = 100,//压缩质量
                Compliance = PdfCompliance.Pdf17,//优化为PDF1.7的格式
                CreateNoteHyperlinks = true,//超链接
                ExportDocumentStructure = true,//导出文档结构
                FontEmbeddingMode = PdfFontEmbeddingMode.EmbedAll,//嵌入所有字体 
                ImageCompression = PdfImageCompression.Jpeg,//压缩类型
                TextCompression = PdfTextCompression.None,//压缩类型
                SaveFormat = SaveFormat.Pdf
            };

            var targetDoc = new Document();
            // Clearing the new document's nodes keeps its starting empty section out of the
            // output, so the PDF begins with the source content.
            foreach (Node node in targetDoc.ChildNodes)
            {
                node.Remove();

            }
            targetDoc.AppendDocument(doc, ImportFormatMode.KeepSourceFormatting);
            itemInfo.PersentValue = itemInfo.MaxConvertPages * 1.0 / 6;
            var ms = new MemoryStream();
            targetDoc.Save(ms, saveOptions);
            itemInfo.PersentValue = itemInfo.MaxConvertPages * 1.0 / 3;
            var pdf = new Aspose.Pdf.Document(ms);
            // Walking from the last page down keeps the numbers of pages not yet checked unchanged
            // as pages are deleted. Pagelist entries are compared with these 1-based page numbers.
            for (var i = pdf.Pages.Count; i >= 1; i--)
            {
                if (itemInfo.PageRangeSave == "全部") break;
                if (!itemInfo.Pagelist.Contains(i)) pdf.Pages.Delete(i);
            }
            AddStamp(pdf, null);
            SystemInfos.Singleton.SavePDFOrImagesPDF(itemInfo, saveFilePath, pdf);//生成pdf
            pdf.FreeMemory();
            pdf.Dispose();
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            // A Delete status seen after saving removes the written file and leaves
            // FileConvertPath unset.
            if (itemInfo.Status == Enums.StatusType.Delete && File.Exists(saveFilePath))
            {
                File.Delete(saveFilePath);
                return;
            }
            itemInfo.FileConvertPath = saveFilePath;
        }

        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var item in itemInfos)
            {
                Convert(item);
            }
        }

    }
}
