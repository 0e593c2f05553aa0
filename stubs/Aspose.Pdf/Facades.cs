// Stand-in for Aspose.Pdf.Facades (PdfConverter, PdfFileEditor, PdfFileInfo, DocumentPrivilege).
// Backed by poppler (pdftoppm for page images, pdfinfo for encryption), System.Drawing for image formats, and
// PDFsharp for scaling page contents.
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Stubs;
using Stubs.AsposePdf;

namespace Aspose.Pdf.Facades
{
    /// <summary>
    /// Imitates Aspose.Pdf.Facades. DocumentPrivilege is only a marker that Document's encryption
    /// reads, and PdfFileInfo reports encryption through Poppler.IsEncrypted. PdfConverter renders
    /// one page per GetNextImage call at a fixed 150 dpi, and PdfFileEditor scales page contents by
    /// wrapping each page's content streams in a transform.
    /// </summary>
    public sealed class DocumentPrivilege
    {
        DocumentPrivilege()
        {
        }

        /// <summary>Nothing is permitted without the owner password.</summary>
        public static DocumentPrivilege ForbidAll => new DocumentPrivilege();
    }

    public sealed class PdfFileInfo
    {
        readonly string file;

        public PdfFileInfo(string inputFile)
        {
            if (!File.Exists(inputFile))
                throw new FileNotFoundException("File not found.", inputFile);
            file = inputFile;
        }

        public bool IsEncrypted => Poppler.IsEncrypted(file);
    }

    /// <summary>Renders the pages of a document one after another as images (150 dpi, crop box by default).</summary>
    public sealed class PdfConverter
    {
        Document document;
        bool ownsDocument;
        int nextPage = 1;

        public string Password { get; set; }
        public PageCoordinateType CoordinateType { get; set; } = PageCoordinateType.CropBox;

        public void BindPdf(string inputFile)
        {
            document = new Document(inputFile, Password);
            ownsDocument = true;
            nextPage = 1;
        }

        public void BindPdf(Document srcDoc)
        {
            document = srcDoc;
            ownsDocument = false;
            nextPage = 1;
        }

        /// <summary>
        /// Empty in this stub, since each GetNextImage renders its page on demand, whereas Aspose's
        /// DoConvert prepares the conversion before images are fetched.
        /// </summary>
        public void DoConvert()
        {
        }

        public bool HasNextImage() => nextPage <= document.Pages.Count;

        public void GetNextImage(string outputFile, ImageFormat format, int quality)
        {
            using (var stream = File.Create(outputFile))
                WriteNext(stream, format, quality);
        }

        public void GetNextImage(Stream outputStream, ImageFormat format)
        {
            WriteNext(outputStream, format, 100);
        }

        void WriteNext(Stream output, ImageFormat format, int quality)
        {
            int page = nextPage++;
            string dir = ExternalTools.NewTempDir();
            try
            {
                bool jpeg = format.Guid == ImageFormat.Jpeg.Guid;
                string file = Path.Combine(dir, jpeg ? "page.jpg" : "page.png");
                Poppler.RenderPage(document.SnapshotFile, page, 150, jpeg ? "jpeg" : "png", quality, file);
                if (jpeg || format.Guid == ImageFormat.Png.Guid)
                {
                    byte[] bytes = File.ReadAllBytes(file);
                    output.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    using (var image = System.Drawing.Image.FromFile(file))
                        Pictures.SaveAs(image, output, format, quality);
                }
                output.Flush();
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        public void Close()
        {
            if (ownsDocument)
                document.Dispose();
            document = null;
        }
    }

    public sealed class PdfFileEditor
    {
        public sealed class ContentsResizeParameters
        {
            internal readonly double Width, Height;

            ContentsResizeParameters(double width, double height)
            {
                Width = width;
                Height = height;
            }

            /// <summary>New page size (as displayed); the contents are scaled to fill it.</summary>
            public static ContentsResizeParameters PageResize(double width, double height) => new ContentsResizeParameters(width, height);
        }

        /// <summary>Gives each listed page (1-based) the new size and scales its contents to it.</summary>
        public void ResizeContents(Document source, int[] pages, ContentsResizeParameters parameters)
        {
            foreach (int number in pages)
            {
                var page = source.Pages[number];
                bool turned = page.Rotate == Rotation.on90 || page.Rotate == Rotation.on270;
                double newWidth = turned ? parameters.Height : parameters.Width;
                double newHeight = turned ? parameters.Width : parameters.Height;
                PdfPage pdfPage = page.PdfPage;
                PdfRectangle box = Page.VisibleBox(pdfPage);
                if (box.Width <= 0 || box.Height <= 0 || newWidth <= 0 || newHeight <= 0)
                    continue;
                double sx = newWidth / box.Width, sy = newHeight / box.Height;
                string cm = string.Format(CultureInfo.InvariantCulture, "q {0:0.######} 0 0 {1:0.######} {2:0.######} {3:0.######} cm\n", sx, sy, -box.X1 * sx, -box.Y1 * sy);
                pdfPage.Contents.PrependContent().CreateStream(Encoding.ASCII.GetBytes(cm));
                pdfPage.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes("\nQ\n"));
                var newBox = new PdfRectangle(new XPoint(0, 0), new XPoint(newWidth, newHeight));
                pdfPage.MediaBox = newBox;
                if (pdfPage.Elements.ContainsKey("/CropBox"))
                    pdfPage.CropBox = newBox;
                source.Changed();
            }
        }
    }
}
