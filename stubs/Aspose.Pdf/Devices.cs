// Stand-in for Aspose.Pdf.Devices (page rendering devices: PNG, JPEG, BMP, GIF, EMF).
// Backed by poppler's pdftoppm (PNG/JPEG of the crop box at the given resolution), System.Drawing for BMP and
// GIF, and soffice (draw_pdf_import) for EMF.
using System.Drawing.Imaging;
using System.IO;
using Stubs;
using Stubs.AsposePdf;

namespace Aspose.Pdf.Devices
{
    public sealed class Resolution
    {
        internal readonly int X;

        public Resolution(int value)
        {
            X = value;
        }
    }

    public abstract class ImageDevice
    {
        internal readonly Resolution Resolution;

        protected ImageDevice(Resolution resolution)
        {
            Resolution = resolution;
        }

        /// <summary>Writes the image of the page into a file.</summary>
        public void Process(Page page, string outputFileName)
        {
            string dir = ExternalTools.NewTempDir();
            try
            {
                string file = Render(page, dir);
                File.Copy(file, outputFileName, true);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>Writes the image of the page into a stream.</summary>
        public void Process(Page page, Stream output)
        {
            string dir = ExternalTools.NewTempDir();
            try
            {
                byte[] bytes = File.ReadAllBytes(Render(page, dir));
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>Renders the page into a file in dir and returns its path.</summary>
        internal abstract string Render(Page page, string dir);

        internal string RenderPng(Page page, string dir)
        {
            string file = Path.Combine(dir, "page.png");
            Poppler.RenderPage(page.Document.SnapshotFile, page.Number, Resolution.X, "png", 100, file);
            return file;
        }

        internal string Convert(string png, string dir, ImageFormat format, string ext)
        {
            string file = Path.Combine(dir, "page" + ext);
            using (var image = System.Drawing.Image.FromFile(png))
            using (var stream = File.Create(file))
                Pictures.SaveAs(image, stream, format);
            return file;
        }
    }

    public sealed class PngDevice : ImageDevice
    {
        public PngDevice(Resolution resolution) : base(resolution)
        {
        }

        internal override string Render(Page page, string dir) => RenderPng(page, dir);
    }

    public sealed class JpegDevice : ImageDevice
    {
        readonly int quality;

        public JpegDevice(Resolution resolution, int quality) : base(resolution)
        {
            this.quality = quality;
        }

        internal override string Render(Page page, string dir)
        {
            string file = Path.Combine(dir, "page.jpg");
            Poppler.RenderPage(page.Document.SnapshotFile, page.Number, Resolution.X, "jpeg", quality, file);
            return file;
        }
    }

    public sealed class BmpDevice : ImageDevice
    {
        public BmpDevice(Resolution resolution) : base(resolution)
        {
        }

        internal override string Render(Page page, string dir) => Convert(RenderPng(page, dir), dir, ImageFormat.Bmp, ".bmp");
    }

    public sealed class GifDevice : ImageDevice
    {
        public GifDevice(Resolution resolution) : base(resolution)
        {
        }

        internal override string Render(Page page, string dir) => Convert(RenderPng(page, dir), dir, ImageFormat.Gif, ".gif");
    }

    /// <summary>EMF of the page: the page alone as a PDF, turned into a metafile by soffice (vector content).</summary>
    public sealed class EmfDevice : ImageDevice
    {
        public EmfDevice(Resolution resolution) : base(resolution)
        {
        }

        internal override string Render(Page page, string dir)
        {
            string pdf = Path.Combine(dir, "page.pdf");
            using (var single = new Document())
            {
                single.Pages.Add(page);
                single.Save(pdf);
            }
            return ExternalTools.Soffice(pdf, "emf", dir, "draw_pdf_import");
        }
    }
}
