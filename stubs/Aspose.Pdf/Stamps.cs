// Stand-in for Aspose.Pdf stamps (Stamp, TextStamp, ImageStamp, alignments, Color).
// Backed by PDFsharp 6 drawing (XGraphics) with fonts found through fontconfig, and System.Drawing for the
// opacity of pictures.
using System;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using Stubs;
using Stubs.AsposePdf;

namespace Aspose.Pdf
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
    }

    public sealed class Color
    {
        internal readonly System.Drawing.Color Value;

        Color(System.Drawing.Color value)
        {
            Value = value;
        }

        /// <summary>
        /// FromRgb is the only way to make a colour in this stub; Aspose.Pdf.Color also offers
        /// named colours such as Color.Red.
        /// </summary>
        public static Color FromRgb(System.Drawing.Color color) => new Color(color);
    }

    /// <summary>
    /// A stamp drawn on a page: placed by the alignments in the visible page area, scaled by Zoom and turned
    /// RotateAngle degrees counterclockwise about its centre.
    /// </summary>
    public abstract class Stamp
    {
        public double Opacity { get; set; } = 1;
        /// <summary>
        /// Stamps are positioned only by the two alignments and Zoom; Aspose.Pdf stamps also have
        /// XIndent, YIndent and margins, which this stub lacks.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Left;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Bottom;
        public double Zoom { get; set; } = 1;
        public double RotateAngle { get; set; }
        /// <summary>
        /// ImageStamp uses Width and Height as given, so a picture stamp with both left at 0 is
        /// drawn at zero size; Aspose.Pdf's ImageStamp uses the picture's own size then. TextStamp
        /// ignores both and measures its text instead.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }

        internal abstract void Draw(XGraphics gfx, double pageWidth, double pageHeight);

        /// <summary>Top-left corner of a box of the given size aligned in the page; turns the graphics about its centre.</summary>
        internal XPoint Place(XGraphics gfx, double pageWidth, double pageHeight, double w, double h)
        {
            double x = HorizontalAlignment == HorizontalAlignment.Left ? 0 : HorizontalAlignment == HorizontalAlignment.Right ? pageWidth - w : (pageWidth - w) / 2;
            double y = VerticalAlignment == VerticalAlignment.Top ? 0 : VerticalAlignment == VerticalAlignment.Bottom ? pageHeight - h : (pageHeight - h) / 2;
            if (RotateAngle % 360 != 0)
                gfx.RotateAtTransform(-RotateAngle, new XPoint(x + w / 2, y + h / 2));
            return new XPoint(x, y);
        }
    }

    public sealed class TextStamp : Stamp
    {
        readonly string value;

        public TextStamp(string value)
        {
            this.value = value ?? "";
        }

        public Text.TextState TextState { get; } = new Text.TextState();

        internal override void Draw(XGraphics gfx, double pageWidth, double pageHeight)
        {
            if (value.Length == 0)
                return;
            FontConfigResolver.Install();
            string face = FontConfigResolver.Match(TextState.Font.FontName, value);
            // The face is always regular here, because TextState.FontStyle is never read; in
            // Aspose.Pdf a bold or italic style changes the drawn face.
            var font = new XFont(face, TextState.FontSize * Zoom, XFontStyleEx.Regular, new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode));
            var size = gfx.MeasureString(value, font);
            var colour = TextState.ForegroundColor.Value;
            int alpha = (int)Math.Round(Math.Max(0, Math.Min(1, Opacity)) * colour.A);
            var brush = new XSolidBrush(XColor.FromArgb(alpha, colour.R, colour.G, colour.B));
            var state = gfx.Save();
            var at = Place(gfx, pageWidth, pageHeight, size.Width, size.Height);
            gfx.DrawString(value, font, brush, new XRect(at.X, at.Y, size.Width, size.Height), XStringFormats.TopLeft);
            gfx.Restore(state);
        }
    }

    public sealed class ImageStamp : Stamp
    {
        readonly byte[] picture;

        public ImageStamp(Stream stream)
        {
            picture = ExternalTools.ReadAll(stream);
        }

        internal override void Draw(XGraphics gfx, double pageWidth, double pageHeight)
        {
            byte[] bytes = Opacity < 1 ? Pictures.WithOpacity(picture, Opacity) : picture;
            using (var image = Pictures.Load(bytes))
            {
                double w = Width * Zoom;
                double h = Height * Zoom;
                var state = gfx.Save();
                var at = Place(gfx, pageWidth, pageHeight, w, h);
                gfx.DrawImage(image, at.X, at.Y, w, h);
                gfx.Restore(state);
            }
        }
    }

    internal static class Pictures
    {
        /// <summary>A PDFsharp image from picture bytes; formats PDFsharp cannot read go through PNG.</summary>
        public static PdfSharp.Drawing.XImage Load(byte[] bytes)
        {
            try
            {
                return PdfSharp.Drawing.XImage.FromStream(new MemoryStream(bytes));
            }
            catch (Exception)
            {
                using (var image = System.Drawing.Image.FromStream(new MemoryStream(bytes)))
                {
                    var png = new MemoryStream();
                    image.Save(png, ImageFormat.Png);
                    return PdfSharp.Drawing.XImage.FromStream(new MemoryStream(png.ToArray()));
                }
            }
        }

        /// <summary>The picture as PNG with its alpha multiplied by opacity.</summary>
        public static byte[] WithOpacity(byte[] bytes, double opacity)
        {
            using (var source = System.Drawing.Image.FromStream(new MemoryStream(bytes)))
            using (var bitmap = new System.Drawing.Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb))
            {
                using (var g = System.Drawing.Graphics.FromImage(bitmap))
                using (var attributes = new ImageAttributes())
                {
                    attributes.SetColorMatrix(new ColorMatrix { Matrix33 = (float)Math.Max(0, Math.Min(1, opacity)) });
                    g.DrawImage(source, new System.Drawing.Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
                }
                var png = new MemoryStream();
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        /// <summary>Saves an image in a format; JPEG uses the given quality.</summary>
        public static void SaveAs(System.Drawing.Image image, Stream stream, ImageFormat format, int quality = 100)
        {
            if (format.Guid == ImageFormat.Jpeg.Guid)
            {
                var codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Max(1, Math.Min(100, quality)));
                image.Save(stream, codec, parameters);
            }
            else
                image.Save(stream, format);
        }
    }
}
