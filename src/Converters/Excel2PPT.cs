/*
 * Excel-to-PowerPoint converter whose Convert override simply delegates to Other2PPT.
 */
using System;
using System.Text;
using Aspose.Slides;
using Aspose.Cells;
using Aspose.Slides.Export;
using Aspose.Pdf;

namespace PDFConvert.Common.Converters
{
    public class Excel2PPT : Other2PPT
    {
        protected override void Convert(Models.ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }
    }
}
