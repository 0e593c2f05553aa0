using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// doc/docx/ppt/pptx/excel/xls/txt转img，抽象方法处理
    /// </summary>
    public class ExcelPPT2Img : Other2Img
    {
        
    }
}
