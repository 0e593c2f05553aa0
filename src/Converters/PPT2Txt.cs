/*
 * Converts an item by handing it unchanged to the Other2Txt base conversion, adding no steps.
 */
using PDFConvert.Common.Models;
using System;
using System.Text;

namespace PDFConvert.Common.Converters
{
    public class PPT2Txt : Other2Txt
    {
        protected override void Convert(Models.ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }
    }
}
