/*
 * Adds a text or image watermark to every page of a PDF, or only to the first Pages pages.
 * SetStamp builds an Aspose stamp from the settings. Text that must be tiled or flipped is first
 * drawn to a bitmap and handled as an image. Images are rotated, scaled unless they came from
 * text, tiled to the largest page and flipped, and plain text becomes a TextStamp. InitStamp then
 * sets opacity and alignment, and AddStamp walks the pages with an optional per-page callback and
 * a cancel flag. Convert stamps an item's source into its output path; AddStampWithItemInfomation
 * writes next to an earlier result.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using ValdeLia.Helper;
using ValdeLia.Utility.General;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace PDFConvert.Common.Converters
{
    public class PdfStamp : PDFBase
    {
        /// <summary>
        /// InitStamp turns each location into an alignment pair; Tiled makes SetStamp tile the
        /// image over the largest page, and in InitStamp it falls to centre alignment.
        /// </summary>
        public WatermarkSettingsLocation Location { get; set; } = WatermarkSettingsLocation.Center;


        /// <summary>
        /// Stamp opacity, kept in 0..1 by the setter, e.g. 1.5 becomes 1 and -0.2 becomes 0.
        /// </summary>
        private float transparency =1f;
        public float Transparency
        {
            get { return this.transparency; }
            set
            {
                if (value > 1)
                {
                    this.transparency = 1;
                    return;
                }
                else if (value < 0)
                {
                    this.transparency = 0;
                    return;

                }
                this.transparency = value;
            }
        }

        /// <summary>
        /// Scale factor kept in (0, 2]: above 2 becomes 2, and zero or negative becomes 0.01. It
        /// scales text stamps, sets the font size of rendered text (14 × zoom) and resizes other
        /// images.
        /// </summary>
        private float zoom = 1f;
        public float Zoom
        {
            get { return this.zoom; }
            set
            {
                if (value > 2)
                {
                    this.zoom = 2;
                    return;
                }
                else if (value <= 0)
                {
                    this.zoom = 0.01f;

                    return;
                }

                this.zoom = value;
            }
        }

        /// <summary>
        /// Set by SetStamp when text was drawn to a bitmap, so Zoom, already applied through the
        /// font size, is not applied to that image again.
        /// </summary>
        public bool IsTextStamp { get; set; }
        public System.Drawing.Color TextStampColor { get; set; } = System.Drawing.Color.Gray;
        /// <summary>
        /// Angle in degrees kept in 0..360; negatives become 0 and values above 360 become 360.
        /// Images are rotated by this angle, while a TextStamp gets 360 minus it, e.g. 30 becomes
        /// 330.
        /// </summary>
        private float rotateAngle;
        public float RotateAngle
        {
            get { return this.rotateAngle; }
            set
            {
                if (value > 360)
                {
                    this.rotateAngle = 360;
                    return;
                }
                else if (value <= 0)
                {
                    this.rotateAngle = 0;
                    return;

                }
                this.rotateAngle = value;
            }
        }

        public WatermarkSettingsFlip Flip { get; set; }

        public string TextStampValue { get; set; }
        /// <summary>
        /// When set, the image is used instead of the text.
        /// </summary>
        public Bitmap ImageStampValue { get; set; }
        /// <summary>
        /// The stamp SetStamp builds and AddStamp adds to each page.
        /// </summary>
        public Aspose.Pdf.Stamp StampValue { get; set; }
        /// <summary>
        /// 中止添加
        /// </summary>
        public bool AddStampCancel { get; set; } = false;

        /// <summary>
        /// Page limit used by AddStamp when isSetAll is false; Convert and
        /// AddStampWithItemInfomation set it to the item's MaxConvertPages.
        /// </summary>
        public int Pages { get; set; }

        public PdfStamp()
        {
        }
        public PdfStamp(string text)
        {
            TextStampValue = text;
        }
        public PdfStamp(Bitmap image)
        {
            ImageStampValue = image;
        }

        /// <summary>
        /// Empties both sources; SetStamp calls it before storing the rendered text bitmap, so that
        /// bitmap is the only source left.
        /// </summary>
        public void Clear()
        {
            TextStampValue = "";
            ImageStampValue = null;
        }


        /// <summary>
        /// Any exception is caught and only marks the item as an error.
        /// </summary>
        protected override void Convert(ItemInfomation itemInfo)
        {
            try
            {
                var pdf = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password);
                Init(itemInfo, pdf);

                var fileName = GetFilePath(itemInfo);

                if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                }

                this.Pages = itemInfo.MaxConvertPages;

                // The callback runs before each page is stamped and raises progress by one;
                // returning true lets every page be stamped.
                AddStamp(pdf, true, () =>
                {
                    itemInfo.PersentValue++; return true;

                });
                // Progress is set to complete however many pages the callback counted.
                itemInfo.PersentValue = itemInfo.MaxConvertPages;
                AddStamp(pdf, null);
                pdf.Save(fileName);
                itemInfo.FileConvertPath = fileName;
                pdf.FreeMemory();
                pdf.Dispose();

            }
            catch (Exception)
            {
                itemInfo.Status = StatusType.Error;
            }
        }

        protected override void Convert(ItemInfomation[] itemInfos)
        {
            foreach (var itemInfo in itemInfos)
            {
                Convert(itemInfo);
            }
        }

        /// <summary>
        /// Applies Transparency and maps each location to horizontal and vertical alignment; Tiled
        /// and any value not listed get centre alignment.
        /// </summary>
        private void InitStamp(Stamp stamp)
        {
            stamp.Opacity = this.Transparency;

            switch (this.Location)
            {
                case WatermarkSettingsLocation.UpLeft:
                    stamp.HorizontalAlignment = HorizontalAlignment.Left;
                    stamp.VerticalAlignment = VerticalAlignment.Top;

                    break;

                case WatermarkSettingsLocation.Top:
                    stamp.HorizontalAlignment = HorizontalAlignment.Center;
                    stamp.VerticalAlignment = VerticalAlignment.Top;
                    break;

                case WatermarkSettingsLocation.UpRight:
                    stamp.HorizontalAlignment = HorizontalAlignment.Right;
                    stamp.VerticalAlignment = VerticalAlignment.Top;
                    break;

                case WatermarkSettingsLocation.Left:
                    stamp.HorizontalAlignment = HorizontalAlignment.Left;
                    stamp.VerticalAlignment = VerticalAlignment.Center;
                    break;

                case WatermarkSettingsLocation.Center:
                    stamp.HorizontalAlignment = HorizontalAlignment.Center;
                    stamp.VerticalAlignment = VerticalAlignment.Center;
                    break;

                case WatermarkSettingsLocation.Right:
                    stamp.HorizontalAlignment = HorizontalAlignment.Right;
                    stamp.VerticalAlignment = VerticalAlignment.Center;
                    break;

                case WatermarkSettingsLocation.LowerLeft:
                    stamp.HorizontalAlignment = HorizontalAlignment.Left;
                    stamp.VerticalAlignment = VerticalAlignment.Bottom;
                    break;

                case WatermarkSettingsLocation.Bottom:
                    stamp.HorizontalAlignment = HorizontalAlignment.Center;
                    stamp.VerticalAlignment = VerticalAlignment.Bottom;
                    break;

                case WatermarkSettingsLocation.LowerRight:
                    stamp.HorizontalAlignment = HorizontalAlignment.Right;
                    stamp.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                default:
                    stamp.HorizontalAlignment = HorizontalAlignment.Center;
                    stamp.VerticalAlignment = VerticalAlignment.Center;
                    break;
            }

        }

        /// <summary>
        /// Builds StampValue from the current settings and changes them: text that is rendered
        /// replaces TextStampValue with an image, so a later call sees only the image.
        /// </summary>
        public void SetStamp(Document pdf)
        {
            // Text that must be tiled or flipped is drawn centred into a 1000 × 1000 bitmap at
            // font size 14 × zoom in TextStampColor.
            if (this.TextStampValue != "" && this.ImageStampValue == null)
            {
                if (this.Location == WatermarkSettingsLocation.Tiled || this.Flip != WatermarkSettingsFlip.None)
                {
                     var tmpFont = new System.Drawing.Font("微软雅黑", (float)Math.Round(14 * zoom, 2));
                     var tmpBrush = new SolidBrush(this.TextStampColor);
                     var tmpImg = ImagesUtility.TextToImageWatermark(this.TextStampValue, tmpFont, tmpBrush,
                        new RectangleF(0, 0, 1000, 1000),
                        new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center },
                        true
                        );
                    this.Clear();
                    this.ImageStampValue = tmpImg;
                    this.IsTextStamp = true;
                }
            }
            if (this.ImageStampValue != null)
            {
                try
                {
                    // The image is rotated first, then resized by Zoom at 96 dpi unless it came
                    // from text, e.g. a 200 × 100 rotated image at Zoom 1.5 becomes 300 × 150.
                    var img = ImagesUtility.Rotate(this.ImageStampValue, RotateAngle);
                    if (!IsTextStamp)
                    {
                        img = ImagesUtility.ToBitmap(ImagesUtility.ResizeImage(ImagesUtility.ToBitmapImage(img), (int)(img.Width * Zoom), (int)(img.Height * Zoom), 0, 96));
                    }
                    if (this.Location == WatermarkSettingsLocation.Tiled)
                    {
                        // Tiling fills a bitmap as wide as the widest page and as tall as the
                        // tallest, in page units cut to whole numbers.
                        var maxWidth = pdf.Pages.Max(x => x.Rect.Width);
                        var maxHeight = pdf.Pages.Max(x => x.Rect.Height);
                        img = ImagesUtility.GetTileImageWatermark(img, new System.Drawing.Size((int)maxWidth, (int)maxHeight));
                    }
                    // Flipping comes last, so when tiling it mirrors the whole tiled image.
                    switch (this.Flip)
                    {
                        case WatermarkSettingsFlip.Horizontal:
                            img.RotateFlip(RotateFlipType.RotateNoneFlipX);
                            break;
                        case WatermarkSettingsFlip.Vertical:
                            img.RotateFlip(RotateFlipType.RotateNoneFlipY);
                            break;
                        default:
                            break;
                    }
                    // The bitmap goes to Aspose as a PNG stream, and the stamp takes the final
                    // image's pixel width and height.
                    var stream = new MemoryStream();
                    img.Save(stream, ImageFormat.Png);
                    var stamp = new ImageStamp(stream);
                    stamp.Width = img.Width;
                    stamp.Height = img.Height;
                    this.StampValue = stamp;
                }
                catch (Exception)
                {
                    // A stamp that can't be made fails the job, rather than leaving no stamp or
                    // the last one.
                    throw;
                }
            }
            else if (this.TextStampValue != "")
            {
                // Plain text without tiling or flipping: a 14-point regular font in
                // TextStampColor, scaled by Zoom.
                var stamp = new TextStamp(this.TextStampValue);
                stamp.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(this.TextStampColor);
                stamp.TextState.FontSize = 14;
                stamp.TextState.Font = FontRepository.FindFont("Microsoft YaHei");
                stamp.TextState.FontStyle = FontStyles.Regular;
                stamp.Zoom = this.Zoom;
                stamp.RotateAngle = 360 - this.RotateAngle;
                this.StampValue = stamp;
            }
            // Runs after both branches, so opacity and alignment are set for either kind of stamp.
            InitStamp(this.StampValue);
        }

        /// <summary>
        /// With isSetStamp false the stamp is rebuilt by SetStamp first. Pages are visited in order
        /// until the end or AddStampCancel; action, if given, runs before each page and a false
        /// return skips that page. With isSetAll false, stamping stops once Pages pages are
        /// stamped, and skipped pages don't count; Pages 0 still lets one page be stamped.
        /// </summary>
        public void AddStamp(Document pdf, bool isSetStamp, bool isSetAll, Func<bool> action)
        {
            if (!isSetStamp)
            {
                SetStamp(pdf);
            }

            var enumerator = pdf.Pages.GetEnumerator();
            var stampedCount = 0;
            while (enumerator.MoveNext() && AddStampCancel == false)
            {
                if (action == null || action())
                {
                    enumerator.Current.AddStamp(this.StampValue);
                    if (++stampedCount >= Pages && !isSetAll)
                    {
                        break;
                    }
                }
            }
            GC.Collect();
        }
        /// <summary>
        /// Always rebuilds the stamp from the current settings before stamping.
        /// </summary>
        public void AddStamp(Document pdf, bool isSetAll = true, Func<bool> action = null)
        {
            AddStamp(pdf, false, isSetAll, action);
        }

        /// <summary>
        /// Stamps the item's source again and saves it as a PDF named after the source in the
        /// folder of the current result path, which then points to it. isInit false rebuilds the
        /// page list first; failures only mark the item as an error.
        /// </summary>
        public void AddStampWithItemInfomation(ItemInfomation itemInfo, bool isInit = true, bool isSetAll = true, Func<bool> action = null)
        {
            try
            {
                var pdf = new Aspose.Pdf.Document(itemInfo.SourceFilePath, itemInfo.Password);
                var fileName = Path.Combine(Path.GetDirectoryName(itemInfo.FileConvertPath), Path.GetFileNameWithoutExtension(itemInfo.SourceFilePath) + ".pdf");
                if (!isInit)
                {

                    InitPageList(itemInfo, true, false);
                }
                // Used by AddStamp as the page limit when isSetAll is false.
                this.Pages = itemInfo.MaxConvertPages;

                AddStamp(pdf, isSetAll, action);
                itemInfo.FileConvertPath = fileName;

                pdf.Save(fileName);
                pdf.FreeMemory();
                pdf.Dispose();

            }
            catch (Exception)
            {
                itemInfo.Status = StatusType.Error;
            }
        }
    }
}
