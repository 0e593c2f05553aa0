/*
 * Excel-to-image converter whose Convert only forwards each item to the shared Other2Img
 * conversion.
 */
using System;
using Aspose.Cells;

namespace PDFConvert.Common.Converters
{
    public class Excel2Img : Other2Img
    {
        /// <summary>
        /// Excel转换为Img的转换方法
        /// </summary>
        /// <param name="itemInfo">转换项</param>
        protected override void Convert(Models.ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }
    }
}
