/*
 * Excel-to-HTML converter with no logic of its own; Convert defers entirely to Other2Html.
 */
using System;
using Aspose.Cells;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Aspose.Words;
using Aspose.Words.Saving;

namespace PDFConvert.Common.Converters
{
    public class Excel2Html : Other2Html
    {
        protected override void Convert(Models.ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }
    }
}
