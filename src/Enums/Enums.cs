/*
 * Declares the enums the converters share for options, formats and job state. Members with a
 * Description attribute carry display text that can be read through
 * System.ComponentModel.DescriptionAttribute. StatusType carries explicit values 0 to 6, and the
 * converters poll an item's Status for Pause, Delete and Stop between steps. ConvertPattern also
 * sets its values explicitly, while the other enums number their members from 0 in order of
 * declaration.
 */
using System.ComponentModel;

namespace PDFConvert.Common.Enums
{
    /// <summary>
    /// 定义一个压缩质量的枚举
    /// </summary>
    public enum CompressionLevelEnum
    {
        /// <summary>
        /// 质量优先
        /// </summary>
        [Description("质量优先")]
        QualityFirst,
        /// <summary>
        ///标准压缩 
        /// </summary>
        [Description("标准压缩")]
        StandardCompression,
        /// <summary>
        /// 大小优先
        /// </summary>
        [Description("大小优先")]
        SizeFirst
    }

    /// <summary>
    /// 转换格式
    /// </summary>
    public enum ConvertFormat
    {
        /// <summary>
        /// Values follow declaration order, so a member inserted here renumbers every later one,
        /// which matters wherever these values are kept or compared as numbers.
        /// </summary>
        [Description("PDF转Word")]
        Pdf2Word,
        [Description("PDF转Excel")]
        Pdf2Excel,
        [Description("PDF转PPT")]
        Pdf2PPT,
        [Description("PDF转Html")]
        Pdf2Html,
        [Description("PDF转Txt")]
        Pdf2Txt,
        [Description("PDF转图片")]
        Pdf2Img,
        [Description("PDF分割")]
        PdfSplit,
        [Description("PDF添加水印")]
        PdfStamp,
        [Description("PDF加密")]
        PdfEncrypt,
        [Description("PDF合并")]
        PdfMerge,
        [Description("PDF页面提取")]
        PdfExtract,
        [Description("PDF压缩")]
        PdfCompress,
        [Description("PDF解密")]
        PdfDecode,
        [Description("PDF图片提取")]
        PdfGetImg,
        [Description("图片转PDF")]
        Img2Pdf,
        [Description("Office文档转Word")]
        Other2Word,
        [Description("Office文档转Txt")]
        Other2Txt,
        [Description("Office文档转Excel")]
        Other2Excel,
        [Description("Office文档转HTML")]
        Other2Html,
        [Description("Office文档转图片")]
        Other2Img,
        [Description("Office文档转PPT")]
        Other2PPT,
        [Description("Word转PDF")]
        Word2Pdf,
        [Description("Word转Excel")]
        Word2Excel,
        [Description("Word转PPT")]
        Word2PPT,
        [Description("Word转Html")]
        Word2Html,
        [Description("Word转图片")]
        Word2Img,
        [Description("Word转Txt")]
        Word2Txt,
        [Description("Excel转PDF")]
        Excel2Pdf,
        [Description("Excel转Word")]
        Excel2Word,
        [Description("Excel转PPT")]
        Excel2PPT,
        [Description("Excel转Html")]
        Excel2Html,
        [Description("Excel转图片")]
        Excel2Img,
        [Description("Excel转Txt")]
        Excel2Txt,
        [Description("PPT转PDF")]
        PPT2Pdf,
        [Description("PPT转Word")]
        PPT2Word,
        [Description("PPT转Excel")]
        PPT2Excel,
        [Description("PPT转Html")]
        PPT2Html,
        [Description("PPT转图片")]
        PPT2Img,
        [Description("PPT转Txt")]
        PPT2Txt,
        [Description("文件转Html")]
        ExcelPPT2Html,
        [Description("文件转图片")]
        ExcelPPT2Img,
        [Description("文件转Txt")]
        ExcelPPT2Txt,
    }

    /// <summary>
    /// PDF转换模式
    /// </summary>
    public enum ConvertPattern
    {
        /// <summary>
        /// Explicit values keep each pattern's number fixed even if members are reordered.
        /// </summary>
        Pdf2DocBySpeed = 0,
        Pdf2DocByCompatible = 1,
        PdfSplitByPage = 2,
        PdfSplitByCustomize = 3,
    }

    /// <summary>
    /// 支持的文件类型
    /// </summary>
    public enum FileTypeDefine
    {
        /// <summary>
        /// UnKnow is 0, so it is also the value a FileTypeDefine field holds before it is set.
        /// </summary>
        UnKnow,
        Excel,
        Image,
        Pdf,
        PPT,
        Txt,
        Word,
        Html,
        EPub,
        Mobi,
        Caj,
    }

    public enum ImagesQualityEnum
    {
        [Description("原图")]
        OriginalImage,
        [Description("高")]
        HighQuality,
        [Description("中")]
        MediumQuality,
        [Description("低")]
        LowQuality
    }

    /// <summary>
    /// The Description texts name the choices as output by page, output as file, and merged output.
    /// </summary>
    public enum PageExtractionOutputMethodEnum
    {
        [Description("按页输出")]
        OutputByPage,
        [Description("按文件输出")]
        OutputAsFile,
        [Description("合并输出")]
        MergeOutput,
    }

    public enum PaymentRequestEnum
    {
        [Description("标题栏")]
        TitleBox,
        [Description("会员邀请")]
        PrimeDialog,
        [Description("试用限制")]
        PrimeChecked
    }

    /// <summary>
    /// 图片格式
    /// </summary>
    public enum PicFormat
    {
        /// <summary>
        /// Numbered in order from BMP as 0 to WMF as 6.
        /// </summary>
        BMP,
        EMF,
        GIF,
        JPG,
        PNG,
        TIF,
        WMF
    }

    /// <summary>
    /// 当前页面状态
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        /// 开始
        /// </summary>
        Start = 0,
        /// <summary>
        /// 暂停
        /// </summary>
        Pause = 1,
        /// <summary>
        /// 删除
        /// </summary>
        Delete = 2,
        /// <summary>
        /// 停止
        /// </summary>
        Stop = 3,
        /// <summary>
        /// 完成
        /// </summary>
        Done = 4,
        /// <summary>
        /// 就绪
        /// </summary>
        Ready = 5,
        /// <summary>
        /// 有错误
        /// </summary>
        Error = 6,
    }

    /// <summary>
    /// 水印类型
    /// </summary>
    public enum WaterSettingsType
    {
        /// <summary>
        /// 无水印
        /// </summary>
        None,
        /// <summary>
        /// 文字水印
        /// </summary>
        Text,
        /// <summary>
        /// 图片水印
        /// </summary>
        Image,
    }


    /// <summary>
    /// None is 0, so an unset flip value means no flip.
    /// </summary>
    public enum WatermarkSettingsFlip
    {
        None,
        Horizontal,
        Vertical
    }

    /// <summary>
    /// The first nine members name a 3x3 grid of positions, read row by row from the upper left as
    /// 0 to 8. Tiled, last at 9, stands apart from the grid.
    /// </summary>
    public enum WatermarkSettingsLocation
    {
        UpLeft,
        Top,
        UpRight,
        Left,
        Center,
        Right,
        LowerLeft,
        Bottom,
        LowerRight,
        Tiled
    }

    /// <summary>
    /// word输出方式
    /// </summary>
    public enum WordWriterEnum
    {
        /// <summary>
        /// 版式输出
        /// </summary>
        Typesetting,
        /// <summary>
        /// 文字编辑
        /// </summary>
        TextEdit
    }
}
