/*
 * Base for Word converters. GetPageCount loads the document and returns its page count, and Init
 * sets up the item's page list and makes Microsoft YaHei the document's default font.
 */
using Aspose.Words;
using PDFConvert.Common.Models;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// 文字转换的基类
    /// </summary>
    public abstract class WordBase : ConversionCheck
    {
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            var doc = new Document(itemInfo.SourceFilePath);
            return doc.PageCount;
        }

        public  virtual void Init(ItemInfomation itemInfo, Document doc)
        {
            InitPageList(itemInfo, true, false);
            doc.Styles.DefaultFont.Name = "Microsoft YaHei";
        }


    }
}
