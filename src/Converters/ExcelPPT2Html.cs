using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// doc/docx/ppt/pptx/excel/xls/txt转html操作，抽象方法处理
    /// </summary>
    public class ExcelPPT2Html : Other2Html
    {
        
    }
}
