/*
 * Holds one input file of a conversion run, with its paths, passwords, page selection, progress
 * and result. In the example program, the file's path, output folder, index, passwords and shared
 * converter are set when the item is built. The page count and page range are added before the
 * conversion starts. After the conversion, the status, path and estimated size are read back and
 * printed.
 */
using PDFConvert.Common.Enums;
using System;
using System.Collections.Generic;

namespace PDFConvert.Common.Models
{
    /// <summary>
    /// 转换列表中的一个文件及其转换状态
    /// </summary>
    public class ItemInfomation
    {
        /// <summary>
        /// 源文件路径
        /// </summary>
        public string SourceFilePath { get; set; }

        /// <summary>
        /// 输出文件夹，转换后为输出文件路径
        /// </summary>
        public string FileConvertPath { get; set; }

        /// <summary>
        /// 指定的输出文件路径，为空时按输出文件夹生成
        /// </summary>
        public string FileConvertOutputPath { get; set; }

        /// <summary>
        /// 合并时使用的临时文件
        /// </summary>
        public string TempPath { get; set; }

        public bool IsUsedTempPath { get; set; }

        /// <summary>
        /// 在列表中的序号
        /// </summary>
        public int FileIndex { get; set; }

        /// <summary>
        /// 页面范围，如 1-3,5
        /// </summary>
        public string PageRangeSave { get; set; } = "";

        /// <summary>
        /// 打开密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 加密时设置的新密码
        /// </summary>
        public string OwnPassword { get; set; }

        /// <summary>
        /// The example program fills this from converter.GetPageCount. A count of 0 or less makes
        /// it skip the --pages check against this file.
        /// </summary>
        public int TotalPages { get; set; }

        public string TotalPagesStr { get; set; }

        /// <summary>
        /// 要转换的页面（从1开始）
        /// </summary>
        public List<int> Pagelist { get; set; } = new List<int>();

        public int MaxConvertPages { get; set; }

        /// <summary>
        /// 已完成的步数
        /// </summary>
        public double PersentValue { get; set; }

        /// <summary>
        /// Every item starts as Ready until a converter changes it.
        /// </summary>
        public StatusType Status { get; set; } = StatusType.Ready;

        public Exception Error { get; set; }

        /// <summary>
        /// In the example program every item of a run points to the same converter instance.
        /// </summary>
        public AbstractConvert Converter { get; set; }

        /// <summary>
        /// PDF分割方式
        /// </summary>
        public ConvertPattern Pattern { get; set; }

        public string FileEstimateSize { get; set; }

        public int PDFCompressQuality { get; set; }

        /// <summary>
        /// Each item gets its own instance. A Name=Value setting found on no earlier target lands
        /// here and is written into every item's instance.
        /// </summary>
        public OfficeDocumentOptions OfficeOptions { get; set; } = new OfficeDocumentOptions();

        /// <summary>
        /// 图片分辨率，如 800*600
        /// </summary>
        public string PictureResolution { get; set; }
    }
}
