/*
 * Common base for Excel converters. The page count is the number of worksheets, and Init builds
 * the item's page list and then sets the workbook's default font before conversion.
 */
using Aspose.Cells;

using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;

namespace PDFConvert.Common.Converters
{
    public abstract class ExcelBase : ConversionCheck
    {
        /// <summary>
        /// 获取Excel页数
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            Workbook excel = new Workbook(itemInfo.SourceFilePath);

            return excel.Worksheets.Count;
        }

        public virtual void Init(ItemInfomation itemInfo, Workbook excel)
        {
            InitPageList(itemInfo);

            excel.DefaultStyle.Font.Name = "Microsoft YaHei";
        }
    }
}
