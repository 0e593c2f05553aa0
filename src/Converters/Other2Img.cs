/*
 * Renders a Word, Excel or PowerPoint source to an in-memory PDF through GetPDFDocument, then
 * passes it to Pdf2Img, which writes the image output for the item.
 */
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// doc/docx/ppt/pptx/excel/xls/txt转图片转换类
    /// </summary>
    public class Other2Img : OtherConvertBase
    {
        /// <summary>
        /// 转换类
        /// </summary>
        /// <param name="itemInfo"></param>
        protected override void Convert(ItemInfomation itemInfo)
        {
            Aspose.Pdf.Document document = GetPDFDocument(itemInfo);
            var pdf2Img = new Pdf2Img();
            pdf2Img.FileToImg(document, itemInfo);
        }

        /// <summary>
        /// 批量转换类
        /// </summary>
        /// <param name="itemInfos"></param>
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            // Items convert one at a time, and an exception from any item ends the loop before
            // later items are converted.
            foreach (var itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }
    }
}
