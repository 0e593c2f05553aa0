using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// doc/docx/ppt/pptx/excel/xls/txt转txt，抽象方法处理
    /// </summary>
    public class ExcelPPT2Txt : Other2Txt
    {
        
    }
}
