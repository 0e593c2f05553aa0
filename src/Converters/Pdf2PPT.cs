/*
 * Turns the selected pages of a PDF into one PowerPoint file: pages are split into batches of 20,
 * each batch is saved as a temporary .pptx through Aspose.Pdf, and every slide of those files is
 * then cloned into a single Aspose.Slides presentation. A batch that fails is redone page by page,
 * and if the merged save fails the whole selection is converted in one pass. The item's Status is
 * polled in the batch and merge loops: Pause waits in place, while Stop or Delete releases the
 * source and deletes the temporary folder. PersentValue advances once per batch and ends at
 * MaxConvertPages.
 */
using Aspose.Pdf;
using Aspose.Slides;
using ValdeLia.Utility.General;
using ValdeLia.Utility.SoftUtility;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using saveFormat = Aspose.Slides.Export.SaveFormat;

namespace PDFConvert.Common.Converters
{
    public partial class Pdf2PPT : PDFBase
    {
        /// <summary>
        /// Opens the source with the item's password and calls Init before converting; there is no
        /// using block because ConvertToPPT disposes the document when it stops or finishes.
        /// </summary>
        protected override void Convert(ItemInfomation itemInfo)
        {
            var doc = new Document(itemInfo.SourceFilePath, itemInfo.Password);
            Init(itemInfo, doc);
            FileToPPT(doc, itemInfo);
        }

        /// <summary>
        /// Items run one after another; an exception from one ends the loop.
        /// </summary>
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var itemInfo in itemInfos)
            {
                this.Convert(itemInfo);
            }
        }

        internal void FileToPPT(Document pdf, ItemInfomation itemInfo)
        {
            ConvertToPPT(pdf, itemInfo);
        }

        /// <summary>
        /// Fallback for a batch that failed to save: writes each Pagelist position from start to
        /// end-1 to its own .pptx and returns the paths in page order. A page whose save throws is
        /// replaced by a one-page blank file, so the merge keeps one slide per selected page. On
        /// Stop or Delete it returns the paths made so far and leaves cleanup to the caller.
        /// </summary>
        List<string> ConvertByPerPage(Document pdf, PptxSaveOptions option, ItemInfomation itemInfo, int start, int end)
        {
            var pptxFilePaths = new List<string>();
            string tempFolderPath = Path.Combine(Path.GetTempPath(), SoftUtility.SoftInfo.SoftEngName) + "\\" + itemInfo.FileIndex.ToString();
            Document a_doc = new Document();
            for (int i = start; i < end; i++)
            {
                if (itemInfo.Status == StatusType.Pause)
                {
                    // Stepping back retries the same page after the sleep, so a paused item waits
                    // here until its status changes.
                    i--;
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                else if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    a_doc.FreeMemory();
                    a_doc.Dispose();
                    return pptxFilePaths;
                }

                // For FileIndex 3 and position 25 this is 3_25per.pptx; the per suffix keeps it
                // apart from batch files such as 3_2.pptx in the same folder.
                string outFile = tempFolderPath + "\\" + itemInfo.FileIndex.ToString() + "_" + i.ToString() + "per.pptx";
                var pageIndex = itemInfo.Pagelist[i];
                // The scratch document is reused, so it is emptied first to hold only this page.
                a_doc.Pages.Delete();
                Page docPage = pdf.Pages[pageIndex];
                a_doc.Pages.Add(docPage);
                try
                {
                    a_doc.Save(outFile, Aspose.Pdf.SaveFormat.Pptx);
                    // The finally still runs on this continue, so the path is recorded after a
                    // normal save and after the blank-page save alike.
                    continue;
                }
                catch
                {
                    var doc = new Document();
                    doc.Pages.Add();
                    doc.Save(outFile, Aspose.Pdf.SaveFormat.Pptx);
                    doc.FreeMemory();
                    doc.Dispose();
                }
                finally
                {
                    pptxFilePaths.Add(outFile);
                }
            }
            a_doc.FreeMemory();
            a_doc.Dispose();
            return pptxFilePaths;
        }


        void ConvertToPPT(Document pdf, ItemInfomation itemInfo)
        {
            var option = new PptxSaveOptions
            {
                TryMergeAdjacentSameBackgroundImages = false,
                ExtractOcrSublayerOnly = false,
                CloseResponse = false
            };
            // 直接转ppt会在转换后丢失超链接信息，网上搜索有人说按页转后再合并能成功。
            // 但实际情况是，按页转后合并，超链接确实存在，但是内存会占用越来越大，直至崩溃。
            // 所以先将要转换的转成slides对象，然后转换到ppt中，内存管控还可以。转换完后再合并。
            string tempFolderPath = Path.Combine(Path.GetTempPath(), SoftUtility.SoftInfo.SoftEngName) + "\\" + itemInfo.FileIndex.ToString();
            // Keyed by the item's FileIndex; the per-page fallback builds the same path, so all
            // temporary parts are removed with this one folder.
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }
            // Batches of 20: 45 pages give 3 batches, and an empty selection gives 0, so no batch
            // runs and an empty presentation is saved.
            var maxPPTFile = (int)Math.Ceiling(itemInfo.Pagelist.Count * 1.0 / 20);
            // The extra step stands for the merge; the last finally sets PersentValue to this
            // maximum.
            itemInfo.MaxConvertPages = maxPPTFile + 1;
            var pptxFilePaths = new List<string>();
            for (int i = 1; i <= maxPPTFile; i++)
            {
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                else if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    // 处理内存显示问题
                    pdf.FreeMemory();
                    pdf.Dispose();
                    Directory.Delete(tempFolderPath, true);
                    return;
                }
                string outFile = tempFolderPath + "\\" + itemInfo.FileIndex.ToString() + "_" + i.ToString() + ".pptx";
                // The last batch is clipped to the selection: with 45 pages, i = 3 covers
                // positions 40 to 44.
                var toPageIndex = i * 20 > itemInfo.Pagelist.Count ? itemInfo.Pagelist.Count : i * 20;

                var fmPageIndex = (i - 1) * 20;
                Document a_doc = new Document();
                try
                {
                    for (int itr = fmPageIndex; itr < toPageIndex; itr++)
                    {
                        var pageIndex = itemInfo.Pagelist[itr];
                        Page docPage = pdf.Pages[pageIndex];
                        a_doc.Pages.Add(docPage);
                    }

                    a_doc.Save(outFile, Aspose.Pdf.SaveFormat.Pptx);
                    pptxFilePaths.Add(outFile);
                    // The finally runs for this continue and for the one in catch, so each batch,
                    // successful or not, releases its scratch document and adds one to progress.
                    continue;
                }
                catch (Exception)
                {
                    // 如果分批转换失败了，转换后合并不了文件会报错，所以只能逐页转再合并
                    var pageFilePaths = ConvertByPerPage(pdf, option, itemInfo, fmPageIndex, toPageIndex);
                    // Per-page paths take the failed batch's place, so slide order still follows
                    // Pagelist.
                    pptxFilePaths.AddRange(pageFilePaths);
                    continue;
                }
                finally
                {
                    a_doc.FreeMemory();
                    a_doc.Dispose();
                    base.FlushMemory();
                    itemInfo.PersentValue++;
                }
            }
            Presentation presentation = new Presentation();
            // 因为这个类库新创建的PPT，会自带一张空白的slide，所以要先删除。
            if (presentation.Slides.Count > 0)
            {
                presentation.Slides.RemoveAt(0);
            }
            for (int s = 0; s < pptxFilePaths.Count; s++)
            {
                if (itemInfo.Status == StatusType.Pause)
                {
                    s--;
                    System.Threading.Thread.Sleep(50);
                    continue;
                }
                else if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    presentation.Dispose();
                    pdf.FreeMemory();
                    pdf.Dispose();
                    Directory.Delete(tempFolderPath, true);
                    return;
                }
                var outFile = pptxFilePaths[s];
                if (File.Exists(outFile))
                {
                    var partPresentation = new Presentation(outFile);
                    // The size is set without scaling from each part in turn, so the output takes
                    // the slide size of the last existing part.
                    presentation.SlideSize.SetSize(partPresentation.SlideSize.Size.Width, partPresentation.SlideSize.Size.Height, Aspose.Slides.SlideSizeScaleType.DoNotScale);
                    foreach (ISlide sld in partPresentation.Slides)
                    {
                        // AddClone copies the slide into the target, which is why the part can be
                        // disposed right after.
                        presentation.Slides.AddClone(sld);
                    }

                    partPresentation.Dispose();
                }
            }
            try
            {
                var filePath = GetFilePath(itemInfo);

                presentation.Save(filePath, SystemInfos.Singleton.IsOutNewDocument ? saveFormat.Pptx : saveFormat.Ppt);
                itemInfo.FileConvertPath = filePath;
            }
            catch
            {
                // Runs before the finally disposes pdf, which this one-pass fallback still reads.
                SpecConvertToPPT(pdf, itemInfo);
                return;
            }
            finally
            {
                // Runs after both the normal save and the fallback's return, so progress completes
                // and the folder, presentation and source are released either way.
                itemInfo.PersentValue = itemInfo.MaxConvertPages;
                Directory.Delete(tempFolderPath, true);
                presentation.Dispose();
                pdf.FreeMemory();
                pdf.Dispose();
            }
        }

        /// <summary>
        /// 合并失败时，将所选页面一次转换为PPT
        /// </summary>
        void SpecConvertToPPT(Document pdf, ItemInfomation itemInfo)
        {
            // Copies every selected page into one document, saves it as .pptx under a random temp
            // name, then reopens it with Aspose.Slides only to write .pptx or .ppt to the output
            // path.
            var filePath = GetFilePath(itemInfo);
            string pptxFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pptx");
            Document a_doc = new Document();
            foreach (var pageIndex in itemInfo.Pagelist)
            {
                a_doc.Pages.Add(pdf.Pages[pageIndex]);
            }
            a_doc.Save(pptxFile, Aspose.Pdf.SaveFormat.Pptx);
            a_doc.FreeMemory();
            a_doc.Dispose();
            using (var presentation = new Presentation(pptxFile))
            {
                presentation.Save(filePath, SystemInfos.Singleton.IsOutNewDocument ? saveFormat.Pptx : saveFormat.Ppt);
            }
            // Deleted after the using block has closed the presentation that read it.
            File.Delete(pptxFile);
            itemInfo.FileConvertPath = filePath;
        }
    }
}
