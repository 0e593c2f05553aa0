/*
 * Extracts the selected pages in one of three ways set in SystemInfos: each page to its own file
 * through PdfSplit, each item to one file through PdfMerge, or all items merged into one file.
 * Each output goes into a unique folder derived from the item's FileConvertPath and source file
 * name. The image-PDF setting is off during extraction, and the helpers get this converter's stamp
 * flag.
 */
using ValdeLia.Utility.General;
using PDFConvert.Common.Models;
using System.IO;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// 页面提取
    /// </summary>
    public class PdfExtract : PDFBase
    {
        /// <summary>
        /// Single items do nothing here; all work goes through the array overload and Extract.
        /// </summary>
        protected override void Convert(ItemInfomation itemInfo)
        {

        }

        protected override void Convert(ItemInfomation[] itemInfos)
        {
            Extract(itemInfos);
        }


        public void Extract(ItemInfomation[] itemInfoList)
        {
            // The image-PDF setting is turned off while extracting and restored afterwards, also
            // when an exception is thrown.
            bool isImagesPDF = SystemInfos.Singleton.IsImagesPDF;
            SystemInfos.Singleton.IsImagesPDF = false;
            PdfMerge pdfMerge = new PdfMerge();
            PdfSplit pdfSplit = new PdfSplit();
            pdfMerge.IsNeedToAddStamp = pdfSplit.IsNeedToAddStamp = IsNeedToAddStamp;
            try
            {
                // A method value outside the three cases writes nothing.
                switch (SystemInfos.Singleton.PageExtractionOutputMethod)
                {
                    //按页输出
                    case Enums.PageExtractionOutputMethodEnum.OutputByPage:
                        foreach (var itemInfo in itemInfoList)
                        {
                            // FileConvertPath is replaced by the folder GetUniqueFolderPath
                            // returns for the source name plus the suffix.
                            itemInfo.FileConvertPath = GeneralUtility.GetUniqueFolderPath(itemInfo.FileConvertPath, Path.GetFileNameWithoutExtension(itemInfo.SourceFilePath) + "_页面提取", "", 1);
                            Aspose.Pdf.Document pdf = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password);
                            Init(itemInfo, pdf);
                            this.InitPageList(itemInfo, true, true);
                            foreach (int page in itemInfo.Pagelist)
                            {
                                // Pages are split one at a time, each passed as a one-element
                                // array.
                                pdfSplit.SplitPage(pdf, itemInfo, new int[] { page });
                                // A stop or delete ends the item, as SplitPage may have disposed the document.
                                if (itemInfo.Status == Enums.StatusType.Delete || itemInfo.Status == Enums.StatusType.Stop)
                                {
                                    break;
                                }
                            }
                            pdf.FreeMemory();
                            pdf.Dispose();
                        }
                        break;
                    case Enums.PageExtractionOutputMethodEnum.OutputAsFile:
                        foreach (var itemInfo in itemInfoList)
                        {
                            itemInfo.FileConvertPath = GeneralUtility.GetUniqueFolderPath(itemInfo.FileConvertPath, Path.GetFileNameWithoutExtension(itemInfo.SourceFilePath) + "_页面提取", "", 1);

                            pdfMerge.Merge(new ItemInfomation[] { itemInfo }, GetFilePath(itemInfo));
                        }
                        break;
                    case Enums.PageExtractionOutputMethodEnum.MergeOutput:
                        // All items share the first item's folder and name; an empty list throws
                        // here, and the finally block still restores the setting.
                        itemInfoList[0].FileConvertPath = GeneralUtility.GetUniqueFolderPath(itemInfoList[0].FileConvertPath, Path.GetFileNameWithoutExtension(itemInfoList[0].SourceFilePath) + "_页面提取", "", 1);
                        string fileSavePath = GetFilePath(itemInfoList[0]);
                        pdfMerge.Merge(itemInfoList, fileSavePath);
                        break;
                }
            }
            finally
            {
                SystemInfos.Singleton.IsImagesPDF = isImagesPDF;
            }
        }
    }
}
