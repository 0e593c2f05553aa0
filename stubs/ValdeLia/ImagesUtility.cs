// Stand-in for the maker's helper library (ValdeLia.Utility.General.ImagesUtility): loading,
// resizing, rotating, tiling, combining and watermarking pictures with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace ValdeLia.Utility.General
{
    /// <summary>A decoded picture and its pixel size.</summary>
    public sealed class BitmapImage
    {
        public BitmapImage(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public int PixelWidth => Bitmap.Width;
        public int PixelHeight => Bitmap.Height;
    }

    public static class ImagesUtility
    {
        /// <summary>Loads a picture fully into memory, so the file is not held open.</summary>
        public static Image From(this string path)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(path)))
            using (var image = Image.FromStream(stream))
                return new Bitmap(image);
        }

        public static BitmapImage SourceFrom(string path)
        {
            return new BitmapImage((Bitmap)From(path));
        }

        /// <summary>The size in pixels, whatever resolution the file states.</summary>
        public static System.Windows.Size NonScaledSize(string path)
        {
            using (var image = From(path))
                return new System.Windows.Size(image.Width, image.Height);
        }

        public static BitmapImage ToBitmapImage(Image image)
        {
            return new BitmapImage(new Bitmap(image));
        }

        public static Bitmap ToBitmap(BitmapImage image)
        {
            return image.Bitmap;
        }

        public static BitmapImage ResizeImage(BitmapImage image, int width, int height, int margin = 0, int dpi = 96)
        {
            var result = new Bitmap(Math.Max(1, width + 2 * margin), Math.Max(1, height + 2 * margin));
            result.SetResolution(dpi, dpi);
            using (var g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image.Bitmap, margin, margin, width, height);
            }
            return new BitmapImage(result);
        }

        /// <summary>The picture turned by angle degrees clockwise on a transparent canvas that holds all of it.</summary>
        public static Bitmap Rotate(Image image, float angle)
        {
            double rad = angle * Math.PI / 180;
            double cos = Math.Abs(Math.Cos(rad)), sin = Math.Abs(Math.Sin(rad));
            int w = (int)Math.Ceiling(image.Width * cos + image.Height * sin);
            int h = (int)Math.Ceiling(image.Width * sin + image.Height * cos);
            var result = new Bitmap(Math.Max(1, w), Math.Max(1, h));
            using (var g = Graphics.FromImage(result))
            {
                g.Clear(Color.Transparent);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TranslateTransform(w / 2f, h / 2f);
                g.RotateTransform(angle);
                g.DrawImage(image, -image.Width / 2f, -image.Height / 2f, image.Width, image.Height);
            }
            return result;
        }

        /// <summary>The text drawn on a transparent picture of rect's size, or of the text's own size when fitToText.</summary>
        public static Bitmap TextToImageWatermark(string text, Font font, Brush brush, RectangleF rect, StringFormat format, bool fitToText)
        {
            if (fitToText)
                using (var probe = new Bitmap(1, 1))
                using (var g = Graphics.FromImage(probe))
                {
                    var size = g.MeasureString(text, font, (int)rect.Width, format);
                    rect = new RectangleF(0, 0, (float)Math.Ceiling(size.Width) + 2, (float)Math.Ceiling(size.Height) + 2);
                }
            var result = new Bitmap(Math.Max(1, (int)rect.Width), Math.Max(1, (int)rect.Height));
            using (var g = Graphics.FromImage(result))
            {
                g.Clear(Color.Transparent);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                g.DrawString(text, font, brush, rect, format);
            }
            return result;
        }

        /// <summary>The picture repeated over a transparent canvas of the given size.</summary>
        public static Bitmap GetTileImageWatermark(Image image, Size size)
        {
            var result = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (var g = Graphics.FromImage(result))
            {
                g.Clear(Color.Transparent);
                for (int y = 0; y < size.Height; y += Math.Max(1, image.Height))
                    for (int x = 0; x < size.Width; x += Math.Max(1, image.Width))
                        g.DrawImage(image, x, y, image.Width, image.Height);
            }
            return result;
        }

        /// <summary>A copy of the picture with the watermark drawn over it at (x, y).</summary>
        public static Bitmap AddImageWatermark(Bitmap image, Image watermark, int x, int y)
        {
            var result = new Bitmap(image);
            using (var g = Graphics.FromImage(result))
                g.DrawImage(watermark, x, y, watermark.Width, watermark.Height);
            return result;
        }

        /// <summary>The pictures one below the other, spacing pixels apart, on a background colour.</summary>
        public static Image CombineImages(this IList<Image> images, Color background, Orientation orientation, int spacing = 0)
        {
            int width = images.Max(i => i.Width);
            int height = images.Sum(i => i.Height) + spacing * Math.Max(0, images.Count - 1);
            var result = new Bitmap(width, height);
            using (var g = Graphics.FromImage(result))
            {
                g.Clear(background);
                int offset = 0;
                foreach (var image in images)
                {
                    g.DrawImage(image, 0, offset, image.Width, image.Height);
                    offset += image.Height + spacing;
                }
            }
            return result;
        }
    }
}
