/*
 * Holds a single static method that accepts a PDF document, a text stamp and an image stamp, and
 * returns null without reading any of them.
 */
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;

namespace PDFConvert.Common.BllConvert
{
    public static class PdfWaterHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Document PdfWaterMark(Document pdfTmp, TextStamp textStamp, ImageStamp imageStamp)
        {
            return null;
        }
    }
}
