/*
 * Holds the compression settings for Word, PowerPoint, Excel and PDF jobs: a level, a quick or
 * custom mode, and a JPEG quality for each, plus a target pixels-per-inch for Word. The Word,
 * PowerPoint and Excel compressors read their quality values, and the Word DPI, when each image is
 * encoded. The numeric properties store their values through SetProperty, passing their own names.
 */
using ValdeLia.Utility.SoftUtility;
using PDFConvert.Common.Enums;
using System.Web.Script.Serialization;

namespace PDFConvert.Common.Models
{
    public class OfficeDocumentOptions : ViewModelBase
    {
        /// <summary>
        /// ScriptIgnore keeps this property out of JavaScriptSerializer output, so an object
        /// rebuilt by that serializer starts again at 96.
        /// </summary>
        [ScriptIgnore]
        public int WordCompressJpegDpi
        {
            get { return this.m_WordCompressJpegDpi; }
            set { this.SetProperty(ref this.m_WordCompressJpegDpi, value, "WordCompressJpegDpi"); }
        }
        /// <summary>
        /// Target pixels per inch for Word images; an image at or below it on either axis is left
        /// alone.
        /// </summary>
        private int m_WordCompressJpegDpi = 96;
        /// <summary>
        /// word压缩级别
        /// </summary>
        public CompressionLevelEnum WordCompressionLevel { get; set; } = CompressionLevelEnum.StandardCompression;

        /// <summary>
        /// JPEG quality for Word pictures; values outside 1 to 100 are replaced with 50 where the
        /// image is encoded.
        /// </summary>
        public int WordCompressQuality
        {
            get { return this.m_WordCompressQuality; }
            set { this.SetProperty(ref this.m_WordCompressQuality, value, "WordCompressQuality"); }
        }
        private int m_WordCompressQuality = 50;
        public CompressionModeEnum WordCompressionMode
        { get; set; }

        /// <summary>
        /// ppt压缩级别
        /// </summary>
        public CompressionLevelEnum PPTCompressionLevel { get; set; } = CompressionLevelEnum.StandardCompression;

        public int PPTCompressQuality
        {
            get { return this.m_PPTCompressQuality; }
            set { this.SetProperty(ref this.m_PPTCompressQuality, value, "PPTCompressQuality"); }
        }
        /// <summary>
        /// Also scales PowerPoint image dimensions and resolution; values outside 1 to 100 become
        /// 50 there.
        /// </summary>
        private int m_PPTCompressQuality = 50;
        public CompressionModeEnum PPTCompressionMode
        { get; set; }

        /// <summary>
        /// excel压缩级别
        /// </summary>
        public CompressionLevelEnum ExcelCompressionLevel { get; set; } = CompressionLevelEnum.StandardCompression;
         

        public int ExcelCompressQuality
        {
            get { return this.m_ExcelCompressQuality; }
            set { this.SetProperty(ref this.m_ExcelCompressQuality, value, "ExcelCompressQuality"); }
        }
        /// <summary>
        /// Excel JPEG quality; 0, negative values or anything above 100 are treated as 50 when
        /// pictures are encoded.
        /// </summary>
        private int m_ExcelCompressQuality = 50;
        public CompressionModeEnum ExcelCompressionMode
        { get; set; }

        /// <summary>
        /// pdf压缩级别
        /// </summary>
        public CompressionLevelEnum PDFCompressionLevel { get; set; } = CompressionLevelEnum.StandardCompression;
          
        public int PDFCompressQuality
        {
            get { return this.m_PDFCompressQuality; }
            set { this.SetProperty(ref this.m_PDFCompressQuality, value, "PDFCompressQuality"); }
        }
        private int m_PDFCompressQuality = 50;
        public CompressionModeEnum PDFCompressionMode
        { get; set; }
    }
}
