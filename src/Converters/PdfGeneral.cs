using Aspose.Pdf;
using ValdeLia.Utility.General;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// The per-item Convert does nothing. This class exposes image rendering that can also work on
    /// an in-memory document.
    /// </summary>
    public class PdfGeneral : PDFBase
    {
        protected override void Convert(ItemInfomation itemInfo)
        {
        }
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }


        /// <summary>
        /// 生成图片PDF
        /// </summary>
        public async Task<string> GetImagePDFAsync(ItemInfomation itemInfo, string outputPath, Document pdf = null)
        {
            // Works on a copy of the item. When a document is passed, it is saved to a temp file
            // and used as the source, with the page limits set to its page count; the temp file
            // is deleted afterwards.
            ItemInfomation tmpItemInfo = GeneralUtility.Copy(itemInfo);
            if (pdf != null)
            {
                string tmpFile = Path.GetTempFileName();
                pdf.Save(tmpFile);
                tmpItemInfo.SourceFilePath = tmpFile;
                tmpItemInfo.MaxConvertPages = tmpItemInfo.TotalPages = pdf.Pages.Count;
            }
            string result = await base.GetImagePDFAsync(tmpItemInfo, outputPath, -1);
            if (pdf != null)
                File.Delete(tmpItemInfo.SourceFilePath);
            return result;
        }

        /// <summary>
        /// 把pdf转换成图片
        /// </summary>
        public async Task<string> GetAllImageAsync(ItemInfomation itemInfo, string outputPath, Enums.PicFormat picFormat, int quality = 100, Action<string> action = null, Document pdf = null)
        {
            // Works on a copy of the item. A document that is passed in replaces the item's source
            // file through a temp file, deleted afterwards, and all of its pages are rendered.
            ItemInfomation tmpItemInfo = GeneralUtility.Copy(itemInfo);
            if (pdf != null)
            {
                string tmpFile = Path.GetTempFileName();
                pdf.Save(tmpFile);
                tmpItemInfo.SourceFilePath = tmpFile;
                tmpItemInfo.MaxConvertPages = tmpItemInfo.TotalPages = pdf.Pages.Count;
            }
            string result = await base.GetAllImageAsync(tmpItemInfo, outputPath, picFormat, quality, action, -1);
            if (pdf != null)
                File.Delete(tmpItemInfo.SourceFilePath);
            return result;
        }
    }
}
