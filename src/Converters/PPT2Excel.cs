/*
 * Adds no behaviour of its own; Convert hands each item unchanged to Other2Excel.
 */
using PDFConvert.Common.Models;
using System;

namespace PDFConvert.Common.Converters
{
    public class PPT2Excel : Other2Excel
    {
        protected override void Convert(ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }
    }
}
