/*
 * Adds no behaviour of its own; Convert hands each item unchanged to Other2Html.
 */
using PDFConvert.Common.Models;
using System;

namespace PDFConvert.Common.Converters
{
    public class PPT2Html : Other2Html
    {
        protected override void Convert(ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }
    }
}
