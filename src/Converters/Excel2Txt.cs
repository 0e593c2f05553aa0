/*
 * Excel-to-text converter with no logic of its own; the Convert override passes the item straight
 * to Other2Txt, which does the work.
 */
using System;
using Aspose.Cells;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Aspose.Words;
using Aspose.Words.Saving;

namespace PDFConvert.Common.Converters
{
    public class Excel2Txt : Other2Txt
    {
        #region Protected Methods

        /// <summary>
        /// Excel转换为Txt的转换方法
        /// </summary>
        /// <param name="itemInfo">Excel的转换项</param>
        protected override void Convert(Models.ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }
        #endregion
    }
}
