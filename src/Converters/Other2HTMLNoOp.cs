/*
 * Defines an OtherConvertBase converter whose single-item Convert returns without doing anything.
 * The array overload hands each item to it in turn, so batches also produce no output.
 */
using System;
using PDFConvert.Common.Models;
using Aspose.Cells;
using Aspose.Words;
using Aspose.Slides;
using System.Runtime.CompilerServices;

namespace PDFConvert.Common.Converters
{
    public class Other2HTML : OtherConvertBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Convert(ItemInfomation itemInfo)
        {
            return;
        }

        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }
    }
}
