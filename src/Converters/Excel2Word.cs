/*
 * Excel-to-Word converter that delegates Convert unchanged to Other2Word.
 */
using System;

namespace PDFConvert.Common.Converters
{
    public class Excel2Word : Other2Word
    {
        protected override void Convert(Models.ItemInfomation itemInfo)
        {
            base.Convert(itemInfo);
        }
    }
}
