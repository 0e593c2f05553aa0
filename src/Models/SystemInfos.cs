/*
 * Settings for the whole process, kept on one static instance. The example program stores the
 * chosen ConvertFormat here and sets any matching Name=Value option by reflection before
 * converting. GetDocumentExt maps the current format and IsOutNewDocument to an Office extension.
 * SavePDFOrImagesPDF uses IsImagesPDF to choose between a plain save and a page-image PDF.
 */
using PDFConvert.Common.Converters;
using PDFConvert.Common.Enums;
using System;

namespace PDFConvert.Common.Models
{
    /// <summary>
    /// 系统设置
    /// </summary>
    public class SystemInfos
    {
        /// <summary>
        /// The constructor is public, but all the code shown reads and writes settings through this
        /// one instance. A separately created object would not share them.
        /// </summary>
        public static SystemInfos Singleton { get; } = new SystemInfos();

        /// <summary>
        /// 当前转换功能
        /// </summary>
        public ConvertFormat CurrentConverter { get; set; }

        /// <summary>
        /// 临时文件夹名称
        /// </summary>
        public string TempDirName { get; set; } = "PDFConvert";

        /// <summary>
        /// 非会员可转换的最大页数
        /// </summary>
        public int MaxPage { get; set; } = 5;

        /// <summary>
        /// 非会员页数限制处理，返回是否继续转换
        /// </summary>
        public Func<AbstractConvert, bool> ActionForNonmemberAchieve { get; set; }

        /// <summary>
        /// 输出新版文档（docx/xlsx/pptx），否则为旧版（doc/xls/ppt）
        /// </summary>
        public bool IsOutNewDocument { get; set; } = true;

        /// <summary>
        /// 图片输出格式：BMP、GIF、JPG、PNG、TIF、EMF、WMF
        /// </summary>
        public string ImagesOutputFormat { get; set; } = "PNG";

        public ImagesQualityEnum ImagesQuality { get; set; }

        /// <summary>
        /// 多页图片合并为一张
        /// </summary>
        public bool IsCombineImages { get; set; }

        /// <summary>
        /// 输出为图片型PDF
        /// </summary>
        public bool IsImagesPDF { get; set; }

        public bool IsConvertOfEditMode { get; set; }

        public bool IsConvertOfOcrMode { get; set; }

        public bool IsAutomaticallyPaginate { get; set; }

        /// <summary>
        /// PDF合并时统一页面尺寸
        /// </summary>
        public bool IsUniformPageSize { get; set; }

        /// <summary>
        /// 图片转PDF时统一页面宽度
        /// </summary>
        public bool IsUniformImgPageSize { get; set; }

        /// <summary>
        /// 多张图片合并为一个PDF
        /// </summary>
        public bool IsCombineImagesToPDF { get; set; }

        /// <summary>
        /// 图片转PDF时压缩图片
        /// </summary>
        public bool IsCompressionImagesToPDF { get; set; }

        public PageExtractionOutputMethodEnum PageExtractionOutputMethod { get; set; }

        /// <summary>
        /// 当前功能输出的Office文档扩展名
        /// </summary>
        public string GetDocumentExt()
        {
            // Only the Excel and PPT target formats listed here change the family. For example,
            // Word2Excel with IsOutNewDocument false gives ".xls". Every other value, including
            // Pdf2Word and the enum's default, falls through to ".docx" or ".doc".
            switch (CurrentConverter)
            {
                case ConvertFormat.Pdf2Excel:
                case ConvertFormat.Other2Excel:
                case ConvertFormat.Word2Excel:
                case ConvertFormat.PPT2Excel:
                    return IsOutNewDocument ? ".xlsx" : ".xls";
                case ConvertFormat.Pdf2PPT:
                case ConvertFormat.Other2PPT:
                case ConvertFormat.Word2PPT:
                case ConvertFormat.Excel2PPT:
                    return IsOutNewDocument ? ".pptx" : ".ppt";
                default:
                    return IsOutNewDocument ? ".docx" : ".doc";
            }
        }

        /// <summary>
        /// 保存PDF，设置为图片型PDF时每页转为图片后保存
        /// </summary>
        public void SavePDFOrImagesPDF(ItemInfomation itemInfo, string path, Aspose.Pdf.Document pdf)
        {
            // GetAwaiter().GetResult() blocks until the image-PDF task finishes. A failure comes
            // out as the original exception rather than an AggregateException.
            if (IsImagesPDF)
                new PdfGeneral().GetImagePDFAsync(itemInfo, path, pdf).GetAwaiter().GetResult();
            else
                pdf.Save(path);
        }
    }
}
