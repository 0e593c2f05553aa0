/*
 * Shared base for converters. It provides a hook for the non-member page limit, a fixed-style
 * tiled watermark and a loop that converts items one by one while catching each failure. The
 * constructor points ActionForNonmember at ActionForNonmemberAchieve, which passes this converter
 * to a globally registered callback. The callback's answer is stored in IsContinueWhenReturnFalse.
 * AddStamp does nothing unless IsNeedToAddStamp is set.
 */
using System;
using PDFConvert.Common.Models;
using Aspose.Cells;
using Aspose.Slides;
using Aspose.Words;
using Path = System.IO.Path;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// 转换检查
    /// </summary>
    public abstract class ConversionCheck : AbstractConvert
    {
        /// <summary>
        /// 非会员可转换页数限制处理
        /// </summary>
        public override Action ActionForNonmember { get; set; }
        /// <summary>
        /// 非会员可转换页数限制处理实现
        /// </summary>
        public void ActionForNonmemberAchieve()
        {
            if (Models.SystemInfos.Singleton.ActionForNonmemberAchieve != null)
            {
                // The callback's result replaces the property's initial true. When no callback is
                // registered, the flag keeps whatever value it already had.
                IsContinueWhenReturnFalse = Models.SystemInfos.Singleton.ActionForNonmemberAchieve(this);
            }
        }

        /// <summary>
        /// 添加水印
        /// </summary>
        /// <param name="pdf"></param>
        public void AddStamp(Aspose.Pdf.Document pdf, Func<bool> func = null)
        {
            if(IsNeedToAddStamp)
            {
                PdfStamp pdfStamp = new(Globals.WaterContent);
                pdfStamp.Location = Enums.WatermarkSettingsLocation.Tiled;
                // The style is fixed: tiled text at 325 degrees, transparency 0.5, zoom 2 and no
                // flip. func is passed unchanged to PdfStamp.AddStamp.
                pdfStamp.RotateAngle = 325;
                pdfStamp.Transparency = 0.5f;
                pdfStamp.Zoom = 2;
                pdfStamp.Flip = Enums.WatermarkSettingsFlip.None;
                pdfStamp.AddStamp(pdf, true, func);
            }
        }


        public override bool IsContinueWhenReturnFalse { get; set; } = true;

        /// <summary>
        /// Converts each item in turn. A file that fails is marked as failed on its own, and the
        /// files after it are still converted.
        /// </summary>
        protected void ConvertEachOnItsOwn(ItemInfomation[] itemInfos)
        {
            foreach (var item in itemInfos)
            {
                try
                {
                    Convert(item);
                }
                catch (Exception ex)
                {
                    // The exception and the Error status stay on the item for the caller to
                    // inspect, and the full exception text goes to the log.
                    item.Error = ex;
                    item.Status = Enums.StatusType.Error;
                    LogHelper.WriteLog(ex.ToString(), false);
                }
            }
        }

        public ConversionCheck():base()
        {
            ActionForNonmember = new Action(ActionForNonmemberAchieve);
        }
    }
}
