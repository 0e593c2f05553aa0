/*
 * Declares an AbstractConvert converter whose page count is 0, whose unconverted-page lookup
 * returns null, and whose single-item Convert returns at once. The array overload feeds each item
 * to the single-item Convert in order, so a batch does no work either.
 */
using System;
using System.Collections.Generic;
using PDFConvert.Common.Models;
using Aspose.Pdf;
using System.Management;
using System.Runtime.CompilerServices;

namespace PDFConvert.Common.Converters
{
    public class Doc2Pdf : AbstractConvert
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            return 0;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static List<int> GetUnConvertPageList(ItemInfomation itemInfo, List<int> pageList)
        {

                return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Convert(ItemInfomation itemInfo)
        {
            return;

        }

        /// <summary>
        /// Calls the single-item overload once per element, in array order. An empty array does
        /// nothing, and a null array throws NullReferenceException from the foreach.
        /// </summary>
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }
    }
}
