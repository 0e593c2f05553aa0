/*
 * Converts an item by passing it unchanged to the Other2Html base conversion, with no steps added
 * in this class.
 */
using System;
using System.Text;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Aspose.Words;
using PDFConvert.Common.Models;

namespace PDFConvert.Common.Converters
{
    public class Word2Html : Other2Html
    {
        protected override void Convert(Models.ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }


    }
}
