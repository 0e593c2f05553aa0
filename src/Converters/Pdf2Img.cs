/*
 * Renders the selected pages of a PDF as images in a chosen format and quality, and can stack them
 * into one combined image. Convert opens the document and runs Init, InitPageList and AddStamp
 * before calling FileToImg. Without full permissions, FileToImg stamps a watermark, then renders
 * each page through a 96 DPI device for the configured format and checks itemInfo.Status between
 * pages. Pages meant for combining or PNG compression are written to a scratch folder first. At
 * the end they are either combined into one file or moved into the output folder, and the scratch
 * folder is removed.
 */
using Aspose.Pdf;
using Aspose.Pdf.Devices;

using ValdeLia.Utility.General;
using ValdeLia.Utility.SoftUtility;

using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using SysImage = System.Drawing.Image;
using Font = Aspose.Pdf.Text.Font;
using FontStyle = Aspose.Pdf.Text.FontStyle;
using Orientation = System.Windows.Controls.Orientation;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace PDFConvert.Common.Converters
{
    public class Pdf2Img : PDFBase
    {
        internal void FileToImg(Document pdf, ItemInfomation itemInfo)
        {
            //设置转换图片的分辨率为96
            Resolution resolution = new Resolution(96);

            //生成不同格式的图片设备
            // 用于Windows环境下生成bmp图片
            BmpDevice bmpDevice = new BmpDevice(resolution);
            // 用于Windows Vista环境下生成emf图片
            EmfDevice emfDevice = new EmfDevice(resolution);
            // Gif 格式
            GifDevice gifDevice = new GifDevice(resolution);
            // Jpg 格式
            JpegDevice jpgDevice;
            // Png 格式
            PngDevice pngDevice = new PngDevice(resolution);

            //拓展名
            string ext = $".{SystemInfos.Singleton.ImagesOutputFormat}";
            //获取文件的主文件名
            string fileName = Path.GetFileNameWithoutExtension(itemInfo.SourceFilePath);
            //获取存储的文件夹路径
            string folderName = GeneralUtility.GetUniqueFolderPath(itemInfo.FileConvertPath, Path.GetFileNameWithoutExtension(itemInfo.SourceFilePath) + "_PDF转图片", "", 1);
            // GetTempFileName creates an empty file with a unique name; the check below deletes
            // that file and creates a folder under the same name to serve as scratch space.
            string tempfolderName = Path.GetTempFileName();
            List<SysImage> images = new List<SysImage>();

            bool combine = SystemInfos.Singleton.IsCombineImages;
            ImageFormat imageFormat = ImageFormat.Png;

            // Quality maps OriginalImage to 100, HighQuality to 75, MediumQuality to 50 and
            // LowQuality to 25, and any other value keeps 100; it feeds both the JPEG device and
            // PNG compression.
            int quality = 100;
            switch (SystemInfos.Singleton.ImagesQuality)
            {
                case ImagesQualityEnum.OriginalImage:
                    quality = 100;
                    break;
                case ImagesQualityEnum.HighQuality:
                    quality = 75;
                    break;
                case ImagesQualityEnum.MediumQuality:
                    quality = 50;
                    break;
                case ImagesQualityEnum.LowQuality:
                    quality = 25;
                    break;
                default:
                    break;
            }

            // The JPEG device is built after the switch because it needs the chosen quality.
            jpgDevice = new JpegDevice(resolution, quality);

            //检查输出文件夹是否存在，如果没有则生成文件夹

            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }
            if (!Directory.Exists(tempfolderName))
            {
                File.Delete(tempfolderName);

                Directory.CreateDirectory(tempfolderName);
            }

            //若为试用模式
            if (!ValdeLia.Utility.SoftUtility.SoftUtility.SoftInfo.AllPermissions)
            {
                //加水印
                PdfStamp pdfStamp = new PdfStamp(Globals.WaterContent)
                {
                    Location = WatermarkSettingsLocation.Center,
                    RotateAngle = 315f,
                    Transparency = 0.6f,
                    Zoom = 1.5f,
                    Flip = WatermarkSettingsFlip.None
                };
                // The stamp is applied to the document itself before any page is rendered, so
                // every image made from it carries the watermark.
                pdfStamp.SetStamp(pdf);
                pdfStamp.AddStamp(pdf, true, true, null);
            }
            //遍历所有页面
            for (int i = 0; i < itemInfo.Pagelist.Count; i++)
            {
                Page page = null;
                // While paused, the index is stepped back and the loop sleeps 50 ms, so the same
                // page is tried again until the status changes.
                if (itemInfo.Status == StatusType.Pause)
                {
                    i--;
                    Thread.Sleep(50);
                    continue;
                }
                else
                {

                    // Output files are numbered by list position i, not by page number: with
                    // Pagelist [4, 9] the images end in _0 and _1.
                    int pageIndex = itemInfo.Pagelist[i];
                    page = pdf.Pages[pageIndex];
                    string pageImagePath = string.Empty;
                    if (page != null)
                    {
                        // The configured format text is upper-cased and parsed into PicFormat;
                        // Enum.Parse throws for a name that is not a member.
                        object format = Enum.Parse(typeof(PicFormat), ext.Substring(1).ToUpper());
                        if (format is PicFormat picFormat)
                        {
                            switch (picFormat)
                            {
                                case PicFormat.BMP:
                                    imageFormat = ImageFormat.Bmp;
                                    pageImagePath = Path.Combine(folderName, fileName + "_" + i + ".bmp");
                                    // Only BMP, PNG and JPG honour the combine setting; EMF, GIF,
                                    // TIF and WMF pages are always written straight to the output
                                    // folder.
                                    if (combine)
                                    {
                                        string filePath = Path.Combine(tempfolderName, fileName + "_" + i + ".bmp");
                                        bmpDevice.Process(page, filePath);
                                        // The scratch render is loaded back as an image and stays
                                        // in the list until combining, where it is disposed.
                                        images.Add(filePath.From());
                                    }
                                    else
                                        bmpDevice.Process(page, pageImagePath);
                                    break;
                                case PicFormat.EMF:
                                    pageImagePath = Path.Combine(folderName, fileName + "_" + i + ".emf");
                                    emfDevice.Process(page, pageImagePath);
                                    break;
                                case PicFormat.GIF:
                                    pageImagePath = Path.Combine(folderName, fileName + "_" + i + ".gif");
                                    gifDevice.Process(page, pageImagePath);
                                    break;
                                case PicFormat.PNG:
                                    imageFormat = ImageFormat.Png;
                                    pageImagePath = Path.Combine(folderName, fileName + "_" + i + ".png");
                                    try
                                    {
                                        string filePath = Path.Combine(tempfolderName, fileName + "_" + i + ".png");
                                        if (combine)
                                        {
                                            pngDevice.Process(page, filePath);
                                            images.Add(filePath.From());
                                        }
                                        else if (SystemInfos.Singleton.ImagesQuality != ImagesQualityEnum.OriginalImage)
                                        {
                                            // Without combining, a reduced-quality PNG is rendered
                                            // into the scratch folder and compressed with the
                                            // mapped quality; the move step after the loop later
                                            // carries it to the output folder.
                                            pngDevice.Process(page, filePath);
                                            string newPngPath = Path.GetTempFileName();
                                            PngQuant.PngCompress(filePath, newPngPath, quality, false);
                                            // The compressed file replaces the original only when
                                            // it exists and is non-empty; otherwise the
                                            // uncompressed render is kept and the empty file deleted.
                                            if (File.Exists(newPngPath) && File.Exists(filePath) && new FileInfo(newPngPath).Length > 0)
                                            {
                                                File.Delete(filePath);
                                                File.Move(newPngPath, filePath);
                                            }
                                            else
                                                File.Delete(newPngPath);
                                        }
                                        else
                                            pngDevice.Process(page, pageImagePath);
                                    }
                                    catch
                                    {
                                        // Any exception in the PNG branch falls back to an
                                        // uncompressed render straight into the output folder.
                                        pngDevice.Process(page, pageImagePath);
                                    }
                                    break;
                                case PicFormat.TIF:
                                    pageImagePath = Path.Combine(folderName, fileName + "_" + i + ".tif");
                                    // TIF and WMF go through a BMP written as tmp.bmp in the
                                    // current working directory, which System.Drawing then saves
                                    // again in the target format.
                                    bmpDevice.Process(page, "tmp.bmp");
                                    Bitmap bmp = new Bitmap("tmp.bmp");
                                    bmp.Save(pageImagePath, ImageFormat.Tiff);
                                    bmp.Dispose();
                                    break;
                                case PicFormat.WMF:
                                    pageImagePath = Path.Combine(folderName, fileName + "_" + i + ".wmf");
                                    bmpDevice.Process(page, "tmp.bmp");
                                    Bitmap bmp2 = new Bitmap("tmp.bmp");
                                    bmp2.Save(pageImagePath, ImageFormat.Wmf);
                                    bmp2.Dispose();
                                    break;
                                case PicFormat.JPG:
                                default:
                                    // Any unlisted format is treated as JPG, and ext is reset so a
                                    // combined image gets the .jpg extension.
                                    ext = ".jpg";
                                    imageFormat = ImageFormat.Jpeg;
                                    pageImagePath = Path.Combine(folderName, fileName + "_" + i + ".jpg");
                                    if (combine)
                                    {
                                        string filePath = Path.Combine(tempfolderName, fileName + "_" + i + ".jpg");
                                        jpgDevice.Process(page, filePath);
                                        images.Add(filePath.From());
                                    }
                                    else
                                    {
                                        jpgDevice.Process(page, pageImagePath);
                                    }
                                    break;
                            }
                        }

                        // Stop or delete disposes the loaded images, removes the scratch folder
                        // and returns without combining; images already written to the output
                        // folder stay there.
                        if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                        {
                            if (images != null)
                                foreach (SysImage item in images)
                                {
                                    item.Dispose();
                                }
                            if (Directory.Exists(tempfolderName))
                            {
                                Directory.Delete(tempfolderName, true);
                            }

                            pdf.FreeMemory();
                            pdf.Dispose();

                            return;
                        }
                        // In combine mode the last page adds no progress, leaving the final step
                        // to combining; the finally block sets PersentValue to MaxConvertPages in
                        // every case.
                        if (!combine)
                            itemInfo.PersentValue++;
                        else if (combine && (itemInfo.Pagelist.Count - 1) != i)
                            itemInfo.PersentValue++;

                        //暂存下第一页的地址
                        if (i == 0)
                            itemInfo.FileConvertPath = pageImagePath;
                    }
                }

            }
            try
            {
                // A non-empty list means combine mode: CombineImages joins the images with a white
                // background, vertical orientation and 0, and each source image is disposed before
                // the result is saved.
                if (images.Count > 0)
                {
                    string combinefilepath = Path.Combine(folderName, fileName + ext);
                    SysImage image = images.CombineImages(System.Drawing.Color.White, Orientation.Vertical, 0);
                    foreach (SysImage item in images)
                    {
                        item.Dispose();
                    }
                    // For PNG the combined image is saved to a temp file, compressed into place,
                    // and the temp copy moved in instead if compression throws or writes nothing.
                    if (imageFormat == ImageFormat.Png && SystemInfos.Singleton.ImagesQuality != ImagesQualityEnum.OriginalImage)
                    {
                        string tempfilepath = Path.GetTempFileName();
                        try
                        {
                            image.Save(tempfilepath, imageFormat);
                            PngQuant.PngCompress(tempfilepath, combinefilepath, quality, false);
                            if (File.Exists(tempfilepath) && File.Exists(combinefilepath) && new FileInfo(tempfilepath).Length > 0)
                            {
                                File.Delete(tempfilepath);
                            }
                            else if (File.Exists(tempfilepath))
                                File.Move(tempfilepath, combinefilepath);
                        }
                        catch
                        {
                            if (File.Exists(tempfilepath))
                                File.Move(tempfilepath, combinefilepath);
                        }
                    }
                    else
                        image.Save(combinefilepath, imageFormat);
                    image.Dispose();
                    itemInfo.FileConvertPath = combinefilepath;
                    images.Clear();
                }
                else if (Directory.GetFiles(tempfolderName).Length > 0)
                {
                    // Scratch files are moved one by one when the output folder exists, even when
                    // pages that fell back to writing directly are already there, without
                    // overwriting; otherwise the folder is moved.
                    if (Directory.Exists(folderName))
                    {
                        foreach (string file in Directory.GetFiles(tempfolderName))
                        {
                            string newFile = Path.Combine(folderName, Path.GetFileName(file));
                            if (!File.Exists(newFile))
                            {
                                File.Move(file, newFile);
                            }
                        }
                    }
                    else
                    {
                        Directory.Move(tempfolderName, folderName);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while combining or moving is thrown again as a plain Exception whose
                // message is the original one after a prefix; the finally block still runs.
                throw new Exception("合成失败：" + e.Message);
            }
            finally
            {
                if (Directory.Exists(tempfolderName))
                {
                    // The scratch folder is removed whether or not combining succeeded, and the
                    // output path is set to the folder, replacing the first-page or combined path
                    // set earlier.
                    Directory.Delete(tempfolderName, true);
                }

                itemInfo.FileConvertPath = folderName;
                itemInfo.PersentValue = itemInfo.MaxConvertPages;

                pdf.FreeMemory();
                // The document is disposed here, so the caller must not use it after FileToImg
                // returns or throws.
                pdf.Dispose();
            }
        }

        /// <summary>
        /// 转换单个PDF文件
        /// </summary>
        protected override void Convert(ItemInfomation itemInfo)
        {
            Document pdf = new Document(itemInfo.SourceFilePath, itemInfo.Password);
            Init(itemInfo, pdf);

            //获取需要转换的页码列表
            InitPageList(itemInfo, true, true);

            // AddStamp runs after the page list is built and before rendering, so its effect is
            // part of every rendered page.
            AddStamp(pdf, null);
            FileToImg(pdf, itemInfo);
        }

        /// <summary>
        /// 转换多个PDF文件
        /// </summary>
        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (ItemInfomation itemInfo in itemInfos)
            {
                // Items are converted one after another, so an exception from one item stops the
                // items after it.
                Convert(itemInfo);
            }
        }
    }
}
