/*
 * Base for presentation converters. GetPageCount opens the file with default regular and Asian
 * fonts set, returns its slide count and disposes it through using. Init sets up the item's page
 * list before PPT2Pdf reads Pagelist.
 */
using Aspose.Slides;
using PDFConvert.Common.Models;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// ppt转换的基类
    /// </summary>
    public abstract class PPTBase : ConversionCheck
    {
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            var loadOptions = new LoadOptions(LoadFormat.Auto)
            {
                DefaultRegularFont = "Microsoft YaHei UI",
                DefaultAsianFont = "Microsoft YaHei UI"
            };
            using (var ppt = new Presentation(itemInfo.SourceFilePath, loadOptions))
            {
                return ppt.Slides.Count;
            }
        }

        public virtual void Init(ItemInfomation itemInfo, Presentation ppt)
        {
            InitPageList(itemInfo, true, false);
        }
    }
}
