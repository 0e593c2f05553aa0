/*
 * Converts a Word, Excel or PowerPoint source to Excel. The source is first rendered to an
 * in-memory PDF through GetPDFDocument, then handed to Pdf2Excel.
 */
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// doc/docx/ppt/pptx/excel/xls/txt转Excel转换类
    /// </summary>
    public class Other2Excel : OtherConvertBase
    {
        /// <summary>
        /// 转换类
        /// </summary>
        /// <param name="itemInfo"></param>
        protected override void Convert(ItemInfomation itemInfo)
        {
            Aspose.Pdf.Document document = GetPDFDocument(itemInfo);
            var pdf2Excel = new Pdf2Excel();
            // Documents of up to 50 pages use ConvertLessThan50 and longer ones use
            // ConvertMoreThan50, so 50 pages takes the first path and 51 takes the second.
            if (itemInfo.TotalPages <= 50)
            {
                pdf2Excel.ConvertLessThan50(document, itemInfo);
            }
            else
            {
                pdf2Excel.ConvertMoreThan50(document, itemInfo);
            }
        }

        /// <summary>
        /// 批量转换类
        /// </summary>
        /// <param name="itemInfos"></param>
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            // Items convert in order, and an exception from any item stops the rest.
            foreach (var itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }
    }
}
