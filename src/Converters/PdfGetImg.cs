/*
 * Extracts the pictures embedded in the selected pages of a PDF and writes them as image files
 * into a folder derived from the output path. Each picture is re-encoded through a memory stream
 * into the configured format and may get a tiled, rotated text watermark. It is then either saved
 * straight to the output folder or, when combining is on, saved to a scratch folder and later
 * stacked vertically into one image. Progress rises per page, and pausing spins inside the picture
 * loop. Stop or delete ends the job after the current page; otherwise a finally block cleans up
 * and fails the item when no selected page held any picture.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using ValdeLia.Helper;
using ValdeLia.Utility.General;
using PDFConvert.Common.BllConvert;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace PDFConvert.Common.Converters
{
    public class PdfGetImg : PDFBase
    {
        protected override void Convert(ItemInfomation itemInfo)
        {
            // Set once any selected page has at least one picture; the finally block reads it to
            // fail the item when none was found.
            bool isHaveImages = false;
            var pdf = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password);

            Init(itemInfo, pdf);
            var fileName = Path.GetFileNameWithoutExtension(itemInfo.SourceFilePath);
            // Pictures go into a folder built from the output path and the source file name plus a
            // fixed suffix; GetUniqueFolderPath picks the final name.
            var outputFolder = GeneralUtility.GetUniqueFolderPath(itemInfo.FileConvertPath, Path.GetFileNameWithoutExtension(itemInfo.SourceFilePath) + "_图片提取");

            // The configured format name with a dot, e.g. "png" gives ".png"; without the dot and
            // upper-cased it selects the switch case, and it also names the combined file.
            var ext = "." + SystemInfos.Singleton.ImagesOutputFormat;
            var isCombineImages = SystemInfos.Singleton.IsCombineImages;

            // 作为临时的图片集合
            List<System.Drawing.Image> tmpImages = new List<System.Drawing.Image>();
            // Scratch folder under the system temp path; in combine mode it holds the per-picture
            // files that feed the combined image, and it is deleted at the end.
            var tmpPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Starts as PNG and is overwritten by the switch for each picture; its last value also
            // encodes the combined image.
            ImageFormat tmpFormat = ImageFormat.Png;

            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }

            if (!Directory.Exists(tmpPath))
            {
                Directory.CreateDirectory(tmpPath);
            }
            // Fills itemInfo.Pagelist with the page numbers to process; i indexes that list, so it
            // counts selected pages, not PDF page numbers.
            InitPageList(itemInfo);
            for (int i = 0; i < itemInfo.Pagelist.Count; i++)
            {
                var pageNumber = itemInfo.Pagelist[i];
                var ximages = pdf.Pages[pageNumber].Resources.Images;
                if (ximages.Count > 0)
                    isHaveImages = true;

                // Aspose image collections are 1-based, so j runs from 1 to Count inclusive.
                for (int j = 1; j <= ximages.Count; j++)
                {
                    // While paused, j is stepped back so the same picture is retried after a 50 ms
                    // sleep; the loop stays here until the status changes.
                    if (itemInfo.Status == StatusType.Pause)
                    {
                        j--;
                        Thread.Sleep(50);
                        continue;
                    }
                    try
                    {
                        var outputFile = "";
                        // Name is source name, selected-page index and picture index, e.g.
                        // report_0_1 for the first picture of the first selected page; the switch
                        // adds the extension.
                        var realFilePath = Path.Combine(outputFolder, fileName + "_" + i + "_" + j);

                        // The format setting must match a PicFormat member name in upper case, or
                        // Enum.Parse throws and the item fails.
                        switch (Enum.Parse(typeof(PicFormat), ext.Substring(1).ToUpper(), false))
                        {
                            case PicFormat.BMP:
                                outputFile = realFilePath + ".bmp";
                                tmpFormat = ImageFormat.Bmp;
                                break;

                            case PicFormat.EMF:
                                outputFile = realFilePath + ".emf";
                                tmpFormat = ImageFormat.Emf;
                                break;

                            case PicFormat.GIF:
                                outputFile = realFilePath + ".gif";
                                tmpFormat = ImageFormat.Gif;
                                break;

                            case PicFormat.JPG:
                                outputFile = realFilePath + ".jpg";
                                tmpFormat = ImageFormat.Jpeg;
                                break;

                            case PicFormat.PNG:
                                outputFile = realFilePath + ".png";
                                tmpFormat = ImageFormat.Png;
                                break;

                            case PicFormat.TIF:
                                outputFile = realFilePath + ".tif";
                                tmpFormat = ImageFormat.Tiff;
                                break;

                            case PicFormat.WMF:
                                outputFile = realFilePath + ".wmf";
                                tmpFormat = ImageFormat.Wmf;
                                break;
                        }

                        // The picture is encoded into tmpFormat in memory and reloaded as a GDI+
                        // bitmap so a watermark can be drawn on it.
                        var image = ximages[j];
                        var stream = new MemoryStream();
                        image.Save(stream, tmpFormat);
                        var bmp = (Bitmap)System.Drawing.Image.FromStream(stream);

                        if (IsNeedToAddStamp)
                        {
                            // Watermark text is the global content in black at alpha 180, font
                            // size 28 (14 × 2), laid out centred in a box 5 pixels larger than the
                            // picture, rotated 325 degrees and tiled to the picture's size before
                            // being overlaid at 0,0.
                            int fontsize = 14;
                            var tmpFont = new System.Drawing.Font("微软雅黑", (float)Math.Round(fontsize * 2.0, 2));
                            var tmpWatermark = ImagesUtility.GetTileImageWatermark(ImagesUtility.Rotate(ImagesUtility.TextToImageWatermark(Globals.WaterContent, tmpFont, new SolidBrush(System.Drawing.Color.FromArgb(180, System.Drawing.Color.Black)), new RectangleF(0, 0, bmp.Width + 5, bmp.Height + 5), new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center }, true), 325), new System.Drawing.Size(bmp.Width, bmp.Height));
                            bmp = ImagesUtility.AddImageWatermark(bmp, tmpWatermark, 0, 0);
                        }

                        // outputFile stays empty only when the parsed format matches none of the
                        // cases; then the picture is not saved.
                        if (!string.IsNullOrEmpty(outputFile))
                        {
                            if (isCombineImages)
                            {
                                // In combine mode each picture is saved without extension into the
                                // scratch folder and reloaded, and the loaded image waits in
                                // tmpImages for the combine step.
                                var tmpFilePath = Path.Combine(tmpPath,
                                    fileName + "_" + i + "_" + j);
                                bmp.Save(tmpFilePath, tmpFormat);

                                tmpImages.Add(ImagesUtility.From(tmpFilePath));
                            }
                            else
                            {
                                bmp.Save(outputFile, tmpFormat);
                            }

                            // For the first selected page the result path is set to each picture's
                            // file in turn, so it ends on that page's last picture; after
                            // combining it is replaced by the combined file.
                            if (i == 0)
                            {
                                itemInfo.FileConvertPath = outputFile;
                            }
                        }
                        // This picture's bitmap and stream are released before the next one; in
                        // combine mode the reloaded copy in tmpImages lives on.
                        bmp.Dispose();
                        stream.Dispose();

                    }
                    catch (Exception)
                    {
                        // A picture that can't be saved fails the item, not just that picture.
                        throw;
                    }

                }

                // Stop and delete are checked only between pages, so the current page finishes
                // first. The early return skips combining, the progress reset and the no-picture
                // check, and leaves pictures already written in the output folder.
                if (itemInfo.Status == StatusType.Stop || itemInfo.Status == StatusType.Delete)
                {
                    pdf.FreeMemory();
                    pdf.Dispose();
                    if (Directory.Exists(tmpPath))
                    {
                        Directory.Delete(tmpPath, true);
                    }

                    return;
                }

                // Progress rises by one per page, except that in combine mode the last page's step
                // is withheld; the finally block sets progress to MaxConvertPages either way.
                if (!isCombineImages || itemInfo.Pagelist.Count - 1 != i)
                {

                    itemInfo.PersentValue++;
                }
            }

            try
            {
                // Combine mode: the collected pictures are stacked vertically on white, the
                // sources are disposed, and one file named after the source with the configured
                // extension becomes the item's result.
                if (tmpImages.Count > 0)
                {
                    var tmpImgOutputFile = Path.Combine(outputFolder, fileName + ext);
                    var image = ImagesUtility.CombineImages(tmpImages, System.Drawing.Color.White, System.Windows.Controls.Orientation.Vertical);
                    foreach (var item in tmpImages)
                    {
                        item.Dispose();
                    }
                    image.Save(tmpImgOutputFile, tmpFormat);
                    itemInfo.FileConvertPath = tmpImgOutputFile;
                    tmpImages.Clear();
                }
                else
                {
                    // If the scratch folder holds files, they are moved one by one into the output
                    // folder when it exists and is empty, skipping names already present;
                    // otherwise the scratch folder itself is moved to the output path.
                    if (Directory.GetFiles(tmpPath).Length > 0)
                    {
                        if (Directory.Exists(outputFolder) && Directory.GetFiles(outputFolder).Length == 0)
                        {
                            foreach (var file in Directory.GetFiles(tmpPath))
                            {
                                var newFile = Path.Combine(outputFolder, Path.GetFileName(file));
                                if (!File.Exists(newFile))
                                {
                                    File.Move(file, newFile);
                                }
                            }

                        }
                        else
                        {
                            Directory.Move(tmpPath, outputFolder);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Any combine or move failure is rethrown with a prefix and only the original
                // message text.
                throw new Exception("合成失败：" + ex.Message);
            }
            finally
            {
                // Runs whether or not combining succeeded: removes the scratch folder, marks
                // progress complete and frees the document.
                if (Directory.Exists(tmpPath))
                {
                    Directory.Delete(tmpPath, true);
                }
                itemInfo.PersentValue = itemInfo.MaxConvertPages;
                pdf.FreeMemory();
                pdf.Dispose();

                // Thrown from finally, this no-picture error replaces any exception raised by the
                // combine step.
                if (!isHaveImages)
                {
                    throw new Exception("当前文件未包含图片");
                }
            }
        }

        /// <summary>
        /// Items are processed in order; an exception from one item stops the rest.
        /// </summary>
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }


    }
}
