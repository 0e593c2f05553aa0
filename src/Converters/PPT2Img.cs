/*
 * Adds no behaviour beyond its base: Convert hands each item unchanged to Other2Img, which does
 * all the work.
 */
using Aspose.Slides;
using Aspose.Slides.Export;
using ValdeLia.Utility.General;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;

namespace PDFConvert.Common.Converters
{
    public class PPT2Img : Other2Img
    {
        protected override void Convert(ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }
    }
}
