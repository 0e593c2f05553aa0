/*
 * Shrinks the pictures in a spreadsheet by re-encoding each one as JPEG and writing the workbook
 * to a new path. Convert loads the workbook and lets Compress walk every picture on every sheet.
 * It saves unless the job was stopped or deleted, then reports the output size, or throws when the
 * file did not get smaller. Compress and GetPicThumbnail share the job's ItemInfomation: its
 * Status is checked before each picture, and its PersentValue and MaxConvertPages carry progress.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using PDFConvert.Common.Models;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace PDFConvert.Common.Converters
{
    /// <summary>
    /// excel图片压缩
    /// </summary>
    public class ExcelCompress : ConversionCheck
    {
        /// <summary>
        /// Reports the sheet count as the page count and sets the size estimate to the "--"
        /// placeholder, which Convert later replaces with the real output size.
        /// </summary>
        public override int GetPageCount(ItemInfomation itemInfo)
        {
            using (Workbook wb = new Workbook(itemInfo.SourceFilePath))
            {
                itemInfo.FileEstimateSize = "--";
                return wb.Worksheets.Count;
            }
        }

        /// <summary>
        /// 压缩处理excel
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="itemInfo"></param>
        public void Compress(Workbook doc, ItemInfomation itemInfo)
        {
            itemInfo.PersentValue = 0;
            // The total spans all sheets, so progress is counted per picture, not per sheet; a
            // workbook with no pictures returns before MaxConvertPages is set.
            int count = doc.Worksheets.Sum(x => x.Pictures.Count);
            if (count == 0)
                return;
            itemInfo.MaxConvertPages = count;
            foreach (Worksheet sheet in doc.Worksheets)
            {
                PictureCollection pictures = sheet.Pictures;
                for (int i = 0; i < pictures.Count; i++)
                {
                    Picture picture = pictures[i];
                    if (itemInfo.Status == Enums.StatusType.Pause)
                    {
                        // Stepping the index back makes the loop's increment land on the same
                        // picture, so a paused job waits in 50 ms steps and resumes on that
                        // picture.
                        i--;
                        System.Threading.Thread.Sleep(50);
                    }
                    else if (itemInfo.Status == Enums.StatusType.Delete || itemInfo.Status == Enums.StatusType.Stop)
                    {
                        // Pictures handled before this point are already replaced in the in-memory
                        // workbook; Convert then skips the save.
                        return;
                    }
                    else
                    {
                        // Pictures with empty data are skipped and do not advance PersentValue, so
                        // the counter can end below MaxConvertPages until Convert sets it to the
                        // maximum.
                        if (picture.Data.Length > 0)
                        {
                            MemoryStream ms = new MemoryStream(picture.Data);
                            System.Drawing.Image img = new Bitmap(ms);
                            MemoryStream os = new MemoryStream();
                            // A picture that cannot be encoded keeps its own data.
                            if (GetPicThumbnail(img, os, itemInfo.OfficeOptions.ExcelCompressQuality))
                            {
                                byte[] imageBytes = os.ToArray();
                                // No per-picture size comparison is made; the re-encoded bytes
                                // replace the original whenever encoding succeeds.
                                picture.Data = imageBytes;
                            }
                            os.Dispose();
                            img.Dispose();
                            ms.Dispose();
                            itemInfo.PersentValue++;
                        }
                    }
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
            // The copy keeps the same pixel size, so only the encoding shrinks the picture; since
            // srcImg now refers to the copy, the finally block disposes the copy and the caller
            // still owns and disposes its own image.
            srcImg = new Bitmap(srcImg, new System.Drawing.Size(srcImg.Width, srcImg.Height));
            //什么格式上从srcImg读的出来，就保存成什么格式。
            ImageFormat imageFormat = srcImg.RawFormat;
            EncoderParameters myEncoderParameters = new EncoderParameters();
            long[] quality_arrays = { quality };//压缩质量比例
            EncoderParameter myEncoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality_arrays);
            myEncoderParameters.Param[0] = myEncoderParameter;
            try
            {
                //获得系统中的所有编解码器，包括 BMP 编解码器。
                ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
                //从编解码器列表中找出用指定的格式的编解码器。
                ImageCodecInfo ici = null;
                for (int i = 0; i < encoders.Length; i++)
                {
                    // Matches the encoder by its description text; when found, the picture is
                    // written as JPEG at the given quality, where 0 or 150 has already been turned
                    // into 50.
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
            }catch
            { 
                // On failure the output stream may stay empty, so the caller keeps the picture's
                // own data.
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
            using (Workbook wb = new Workbook(itemInfo.SourceFilePath))
            {
                InitPageList(itemInfo, true, false);
                Compress(wb, itemInfo);
                // Stop and delete end the job with nothing saved.
                if (itemInfo.Status == Enums.StatusType.Delete || itemInfo.Status == Enums.StatusType.Stop)
                    return;
                wb.Save(saveFilePath, SaveFormat.Auto);
            }
            itemInfo.PersentValue = itemInfo.MaxConvertPages;
            //获取压缩文件的大小
            FileInfo fi = new FileInfo(saveFilePath);
            //原文件大小
            long size = new FileInfo(itemInfo.SourceFilePath).Length;
            // Uses MB from 1 MB upward and KB below, with two decimals: 3,500,000 bytes gives
            // "3.34MB" and 512,000 bytes gives "500.00KB".
            itemInfo.FileEstimateSize = (fi.Length / 1024f / 1024f) >= 1f ? string.Format("{0:F2}", (fi.Length / 1024f / 1024f)) + "MB" : string.Format("{0:F2}", (fi.Length / 1024f)) + "KB";
            // An output at least as large as the source counts as failure: the estimate goes back
            // to "--" and the exception is thrown after the file has already been written.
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
