/*
 * Shrinks the images of a presentation by downscaling each one, lowering its stored resolution and
 * re-encoding it as JPEG, then saves the deck to a new path. Convert loads the deck with a fixed
 * default font and hands it to Compress. Unless the job was stopped or deleted, it saves as PPTX
 * or PPT, then rejects an output that is not smaller than the source. Compress walks the
 * presentation's image collection, checking the job's Status before each image and counting
 * progress in PersentValue against MaxConvertPages.
 */
using Aspose.Slides;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.IO;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// ppt图片压缩
    /// </summary>
    public class PPTCompress : ConversionCheck
    {
        /// <summary>
        /// Reports the slide count as the page count and sets the size estimate to the "--"
        /// placeholder until Convert measures the output.
        /// </summary>
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            using (var ppt = new Presentation(itemInfo.SourceFilePath, new LoadOptions(LoadFormat.Auto) { DefaultRegularFont = "Microsoft YaHei UI", DefaultAsianFont = "Microsoft YaHei UI" }))
            {
                int count = ppt.Slides.Count;
                itemInfo.FileEstimateSize = "--";
                return count;
            }
        }

        /// <summary>
        /// 压缩处理ppt
        /// </summary>
        /// <param name="ppt"></param>
        public void Compress(Presentation ppt, ItemInfomation itemInfo)
        {
            // Progress is counted per entry of the presentation's image collection, not per slide;
            // with no images the method returns before MaxConvertPages is set.
            var imgs = ppt.Images;
            int count = imgs.Count;
            itemInfo.PersentValue = 0;
            if (count == 0)
                return;
            itemInfo.MaxConvertPages = count;
            for (int i = 0; i < imgs.Count; i++)
            {
                if (itemInfo.Status == StatusType.Pause)
                {
                    // Stepping back makes the loop's increment revisit the same index, so a paused
                    // job waits in 50 ms steps and resumes on the same image.
                    i--;
                    System.Threading.Thread.Sleep(50);
                }
                else if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    return;
                }
                else
                {
                    var img = imgs[i];
                    // This image is disposed here after encoding; GetPicThumbnail only disposes
                    // the scaled copy it makes. Progress below advances whether or not the image
                    // was replaced.
                    var system_img = img.SystemImage;
                    MemoryStream os = new MemoryStream();
                    // A picture that cannot be encoded keeps its own data.
                    if (GetPicThumbnail(system_img, os, itemInfo.OfficeOptions.PPTCompressQuality))
                    {
                        byte[] imageBytes = os.ToArray();
                        img.ReplaceImage(imageBytes);
                    }
                    itemInfo.PersentValue++;
                    os.Dispose();
                    system_img.Dispose();
                }
            }
        }

        /// <summary>
        /// 压缩图片
        /// </summary>
        public bool GetPicThumbnail(System.Drawing.Image srcImg, MemoryStream output, int quality)
        {
            //EncoderParameter本来是为了控制保存jpeg文件的分辨率和质量
            //质量参数，数值越大越清晰，取值在0--100。
            if (quality > 100 || quality <= 0) quality = 50; //100是最高质量
            //压缩后的图片大小不能小于源文件的25%
            int newWidth = (int)(srcImg.Width * quality * 1.0d / 100);
            // Each side is scaled by the quality percentage but never below a quarter of the
            // original, using integer division. For example, a 2000 x 1000 image at quality 50
            // becomes 1000 x 500, while at quality 10 the 200 x 100 result is raised to 500 x 250.
            int newHeight = (int)(srcImg.Height * quality * 1.0d / 100);
            int newMinWidth = srcImg.Width / 4;
            int newMinHeight = srcImg.Height / 4;
            if (newWidth < newMinWidth)
            {
                newWidth = newMinWidth;
            }
            if (newHeight < newMinHeight)
            {
                newHeight = newMinHeight;
            }
            //压缩图片
            //从原文件复制和通过缩放修改图片的尺寸
            System.Drawing.Bitmap targetImg = new System.Drawing.Bitmap(srcImg, new System.Drawing.Size(newWidth, newHeight));

            //设置新图片的分辨率
            var new_dpiX = targetImg.HorizontalResolution * quality / 100;
            // The resized bitmap's resolution is scaled by the quality percentage, capped at twice
            // the quality value and raised to at least 50. At 96 dpi and quality 50 it is 48,
            // which becomes 50; at 300 dpi and quality 100 it is 300, capped to 200. This changes
            // only resolution metadata, not pixel count.
            var new_dpiY = targetImg.VerticalResolution * quality / 100;
            float maxDpi = quality * 2;
            var realDpiX = new_dpiX < maxDpi ? new_dpiX : maxDpi;
            var realDpiY = new_dpiY < maxDpi ? new_dpiY : maxDpi;
            if (realDpiX < 50f)
                realDpiX = 50f;
            if (realDpiY < 50f)
                realDpiY = 50f;
            targetImg.SetResolution(realDpiX, realDpiY);
            // From here srcImg refers to the scaled bitmap, so the finally block disposes that
            // copy rather than the caller's image.
            srcImg = targetImg;
            //什么格式上从srcImg读的出来，就保存成什么格式。
            var imageFormat = srcImg.RawFormat;
            System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters();
            long[] quality_arrays = { quality };//压缩质量比例
            System.Drawing.Imaging.EncoderParameter myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality_arrays);
            myEncoderParameters.Param[0] = myEncoderParameter;
            try
            {
                //获得系统中的所有编解码器，包括 BMP 编解码器。
                System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                //从编解码器列表中找出用指定的格式的编解码器。
                System.Drawing.Imaging.ImageCodecInfo ici = null;
                for (int i = 0; i < encoders.Length; i++)
                {
                    // Encodes as JPEG at the given quality when an encoder described as "JPEG"
                    // exists; otherwise it saves in the bitmap's raw format.
                    if (encoders[i].FormatDescription.Equals("JPEG"))
                    {
                        ici = encoders[i];
                        break;
                    }
                }
                if (ici != null)
                {
                    srcImg.Save(output, ici, myEncoderParameters);//如果用上面的方法得到编解码器，就是用这行保存。
                }
                else
                {
                    srcImg.Save(output, imageFormat);//什么格式上从srcImg读的出来，就保存成什么格式。
                }
                return true;
            }
            catch
            {
                // Any encoding failure returns false, and Compress then keeps the original image
                // bytes.
                return false;
            }
            finally
            {
                srcImg.Dispose();
            }
        }


        protected override void Convert(ItemInfomation itemInfo)
        {
            string saveFilePath = GetFilePath(itemInfo);
            using (var ppt = new Presentation(itemInfo.SourceFilePath, new LoadOptions(LoadFormat.Auto) { DefaultRegularFont = "Microsoft YaHei UI", DefaultAsianFont = "Microsoft YaHei UI" }))
            {
                InitPageList(itemInfo, true, false);
                Compress(ppt, itemInfo);
                // Stop and delete end the job with nothing saved.
                if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                    return;
                // IsOutNewDocument chooses between PPTX and legacy PPT output, whatever the source
                // format was.
                ppt.Save(saveFilePath, SystemInfos.Singleton.IsOutNewDocument ? Aspose.Slides.Export.SaveFormat.Pptx : Aspose.Slides.Export.SaveFormat.Ppt);
            }
            // Forces the progress bar to full even when a deck has no images.
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            //获取压缩文件的大小
            FileInfo fi = new FileInfo(saveFilePath);
            //原文件大小
            long size = new FileInfo(itemInfo.SourceFilePath).Length;
            // Uses MB from 1 MB up and KB below, with two decimals: 3,500,000 bytes shows as
            // "3.34MB" and 512,000 bytes as "500.00KB".
            itemInfo.FileEstimateSize = (fi.Length / 1024f / 1024f) >= 1f ? string.Format("{0:F2}", (fi.Length / 1024f / 1024f)) + "MB" : string.Format("{0:F2}", (fi.Length / 1024f)) + "KB";
            // An output no smaller than the source resets the estimate to "--" and throws after
            // the file has already been saved.
            if (fi.Length >= size)
            {
                itemInfo.FileEstimateSize = "--";
                throw new Exception("错误信息:对不起!此文件已无法再压缩");
            }
        }

        protected override void Convert(ItemInfomation[] itemInfos)
        {
            ConvertEachOnItsOwn(itemInfos);
        }
    }
}
