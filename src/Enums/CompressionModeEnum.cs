/*
 * Chooses between quick and custom compression; each Description holds the display label.
 */
using System.ComponentModel;

namespace PDFConvert.Common.Enums
{
    public enum CompressionModeEnum
    {
        [Description("快速压缩")]
        Quick,
        [Description("自定义压缩")]
        Custom,
    }
}
