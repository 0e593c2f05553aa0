/*
 * Converts an item by handing it unchanged to the Other2PPT base conversion, adding no steps.
 */
using PDFConvert.Common.Models;
using System;
using System.Text;

namespace PDFConvert.Common.Converters
{
    public class Word2PPT : Other2PPT
    {
        protected override void Convert(Models.ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }
    }
}
