/*
 * Defines an OtherConvertBase converter whose single-item Convert returns immediately. The array
 * overload loops over the items and calls the virtual single-item Convert for each, so a batch
 * does nothing and an empty array returns at once.
 */
using System;
using PDFConvert.Common.Models;
using Aspose.Cells;
using Aspose.Words;
using Aspose.Slides;
using System.Runtime.Remoting.Contexts;
using System.Runtime.CompilerServices;
using Aspose.Pdf;

namespace PDFConvert.Common.Converters
{
    public class Other2TXT : OtherConvertBase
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
