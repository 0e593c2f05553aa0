/*
 * Resamples the raster images in a Word document down to a target pixels-per-inch and re-encodes
 * them as JPEG, keeping each new image only when it is smaller. Convert loads the document, lets
 * Compress visit every shape node, saves unless the job was stopped or deleted, and rejects an
 * output that is not smaller than the source. Compress passes each shape's displayed size and the
 * job's DPI and quality options to ResampleCore, which uses GetEncoderInfo to find the JPEG
 * encoder.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using ValdeLia.Utility.SoftUtility;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// word图片压缩
    /// </summary>
    public class WordCompress : ConversionCheck
    {
        /// <summary>
        /// Uses the document's laid-out page count and sets the size estimate to the "--"
        /// placeholder.
        /// </summary>
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            Document doc = new Document(itemInfo.SourceFilePath);
            int count = doc.PageCount;
            itemInfo.FileEstimateSize = "--";
            return count;
        }

        /// <summary>
        /// 压缩处理word
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="itemInfo"></param>
        public void Compress(Document doc, ItemInfomation itemInfo)
        {
            // The deep search collects shapes at any nesting level. Progress counts every shape,
            // including those ResampleCore leaves unchanged. With no shapes, MaxConvertPages is
            // not set here.
            var nodes = doc.GetChildNodes(NodeType.Shape, true);
            int count = nodes.Count;
            itemInfo.PersentValue = 0;
            if (count == 0)
                return;
            itemInfo.MaxConvertPages = count;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (itemInfo.Status == StatusType.Pause)
                {
                    // Stepping back makes the loop's increment revisit the same shape, so a paused
                    // job waits in 50 ms steps.
                    i--;
                    System.Threading.Thread.Sleep(50);
                }
                else if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                {
                    return;
                }
                else
                {
                    var shape = (Shape)nodes[i];
                    SizeF shapeSizeInPoints = shape.SizeInPoints;
                    ResampleCore(shape.ImageData, shapeSizeInPoints, itemInfo.OfficeOptions.WordCompressJpegDpi, itemInfo.OfficeOptions.WordCompressQuality);
                    itemInfo.PersentValue++;
                }
            }
        }
        /// <summary>
        /// 压缩
        /// </summary>
        /// <param name="imageData"></param>
        /// <param name="shapeSizeInPoints"></param>
        /// <param name="ppi">每英寸像素数</param>
        /// <param name="jpegQuality"></param>
        /// <returns></returns>
        private bool ResampleCore(ImageData imageData, SizeF shapeSizeInPoints, int ppi, int jpegQuality)
        {
            // Returns true only when the image was replaced; every skip or failure leaves the
            // picture as it was and returns false.
            if (jpegQuality > 100 || jpegQuality <= 0) jpegQuality = 50; //100是最高质量
            if (imageData == null)
            {
                return false;
            }
            byte[] bytes = imageData.ImageBytes;
            if (bytes == null)
            {
                // 图像尚未被载入。
                return false;
            }
            ImageType imageType = imageData.ImageType;
            // 跳过对矢量格式的处理。
            if (imageType.Equals(ImageType.Wmf) || imageType.Equals(ImageType.Emf))
            {
                return false;
            }
            try
            {
                var shapeWidthInches = ConvertUtil.PointToInch(shapeSizeInPoints.Width);
                var shapeHeightInches = ConvertUtil.PointToInch(shapeSizeInPoints.Height);
                ImageSize imageSize = imageData.ImageSize;
                // Effective resolution is pixels divided by displayed inches: a 3000 x 1800 px
                // image in a 360 x 216 pt (5 x 3 inch) shape is 600 ppi on both axes.
                double imageResolutionX = imageSize.WidthPixels / shapeWidthInches;
                double imageResolutionY = imageSize.HeightPixels / shapeHeightInches;
                // 当分辨率不高于目标 PPI 时，跳过图像的载入及重新处理。
                if (imageResolutionX <= ppi || imageResolutionY <= ppi)
                {
                    // Either axis at or below the target is enough to skip, so an image is
                    // downsampled only when both axes exceed it.
                    return false;
                }
                using (System.Drawing.Image image = imageData.ToImage())
                {
                    // The new pixel size is the displayed size times the target: the 5 x 3 inch
                    // shape at 96 ppi gets 480 x 288 pixels. A zero-width shape gives an infinite
                    // resolution and a zero width here, so the Bitmap constructor throws and the
                    // catch turns it into a skip.
                    int newWidthInPixels = (int)(shapeWidthInches * ppi);
                    int newHeightInPixels = (int)(shapeHeightInches * ppi);
                    using (Bitmap newImage = new Bitmap(newWidthInPixels, newHeightInPixels))
                    {
                        using (Graphics graphics = Graphics.FromImage(newImage))
                        {
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(image, 0, 0, newWidthInPixels, newHeightInPixels);
                        }
                        // 得到用于保存为 JPEG 的编解码器。
                        ImageCodecInfo imageEncoder = GetEncoderInfo(ImageFormat.Jpeg);
                        EncoderParameters parameters = new EncoderParameters();
                        // 设置压缩质量（范围从 0 到 100）。
                        parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)jpegQuality);
                        //压缩图片
                        MemoryStream msNew = new MemoryStream();
                        newImage.Save(msNew, imageEncoder, parameters);
                        //只有当新图比原图小时才使用压缩过的图。
                        if (msNew.Length < bytes.Length)
                        {
                            // Save leaves the stream position at the end, so it is rewound before
                            // SetImage reads the stream.
                            msNew.Position = 0;
                            imageData.SetImage(msNew);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Decoding, drawing, encoding or a missing JPEG encoder all end here; the error
                // goes to the console and the image is kept.
                Console.WriteLine("处理图像时出错，忽略. " + ex.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// 获取指定格式的图像编解码信息
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders())
            {
                // Matches by format GUID and throws when no encoder exists for the format, which
                // ResampleCore's catch absorbs.
                if (encoder.FormatID == format.Guid)
                {
                    return encoder;
                }
            }
            throw new Exception("找不到编解码器.");
        }

        protected override void Convert(ItemInfomation itemInfo)
        {
            string saveFilePath = GetFilePath(itemInfo);
            Document doc = new Document(itemInfo.SourceFilePath);
            InitPageList(itemInfo, true, true);
            Compress(doc, itemInfo);
            // Stop and delete end the job with nothing saved.
            if (itemInfo.Status == StatusType.Delete || itemInfo.Status == StatusType.Stop)
                return;
            // Save without a format argument takes the output format from the path's extension.
            doc.Save(saveFilePath);
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            //获取压缩文件的大小
            FileInfo fi = new FileInfo(saveFilePath);
            //原文件大小
            long size = new FileInfo(itemInfo.SourceFilePath).Length;
            // Uses MB from 1 MB up and KB below, with two decimals; for example, 512,000 bytes
            // shows as "500.00KB".
            itemInfo.FileEstimateSize = (fi.Length / 1024f / 1024f) >= 1f ? string.Format("{0:F2}", (fi.Length / 1024f / 1024f)) + "MB" : string.Format("{0:F2}", (fi.Length / 1024f)) + "KB";
            // Not shrinking counts as failure: the estimate resets to "--" and the exception is
            // thrown after the file is saved.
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
