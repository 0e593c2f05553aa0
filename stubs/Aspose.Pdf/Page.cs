// Stand-in for Aspose.Pdf pages (Page, PageCollection, Rectangle, Rotation, page paragraphs and images,
// page resources). Backed by PDFsharp 6 (pages, boxes, rotation, import, drawing pictures) and
// poppler's pdfimages (the images of a page).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Stubs;
using Stubs.AsposePdf;

namespace Aspose.Pdf
{
    public enum Rotation
    {
        None = 0,
        on0 = 0,
        on90 = 1,
        on180 = 2,
        on270 = 3,
    }

    public sealed class Rectangle
    {
        internal readonly double LLX, LLY, URX, URY;

        public Rectangle(double llx, double lly, double urx, double ury)
        {
            LLX = Math.Min(llx, urx);
            LLY = Math.Min(lly, ury);
            URX = Math.Max(llx, urx);
            URY = Math.Max(lly, ury);
        }

        internal Rectangle(PdfRectangle r) : this(r.X1, r.Y1, r.X2, r.Y2)
        {
        }

        public double Width => URX - LLX;
        public double Height => URY - LLY;

        internal PdfRectangle ToPdf() => new PdfRectangle(new XPoint(LLX, LLY), new XPoint(URX, URY));
    }

    /// <summary>1-based list of the pages of a document.</summary>
    public sealed class PageCollection : IEnumerable<Page>
    {
        readonly Document document;

        internal PageCollection(Document document)
        {
            this.document = document;
        }

        public int Count => document.PageList.Count;

        public Page this[int index]
        {
            get
            {
                if (index < 1 || index > Count)
                    throw new IndexOutOfRangeException($"Page {index} is out of range (1..{Count}).");
                return document.PageList[index - 1];
            }
        }

        /// <summary>Adds a new empty A4 page.</summary>
        public Page Add()
        {
            document.Work.AddPage();
            document.Changed();
            var page = new Page(document);
            document.PageList.Add(page);
            return page;
        }

        /// <summary>Adds a copy of a page, which may belong to another document.</summary>
        public Page Add(Page page)
        {
            PdfPage source = page.Document.ImportSource.Pages[page.Number - 1];
            document.Work.AddPage(source);
            document.Changed();
            var added = new Page(document);
            document.PageList.Add(added);
            return added;
        }

        /// <summary>Adds copies of all pages of another collection.</summary>
        public void Add(PageCollection pages)
        {
            foreach (var page in new List<Page>(pages))
                Add(page);
        }

        /// <summary>Deletes the page with the given 1-based number.</summary>
        public void Delete(int index)
        {
            if (index < 1 || index > Count)
                throw new IndexOutOfRangeException($"Page {index} is out of range (1..{Count}).");
            document.Work.Pages.RemoveAt(index - 1);
            document.PageList.RemoveAt(index - 1);
            document.Changed();
        }

        /// <summary>Deletes all pages.</summary>
        public void Delete()
        {
            while (Count > 0)
                Delete(Count);
        }

        public IEnumerator<Page> GetEnumerator() => new List<Page>(document.PageList).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Page : IDisposable
    {
        internal readonly Document Document;
        readonly Paragraphs paragraphs = new Paragraphs();

        internal Page(Document document)
        {
            Document = document;
        }

        /// <summary>The 1-based position of this page in its document.</summary>
        internal int Number
        {
            get
            {
                int i = Document.PageList.IndexOf(this);
                if (i < 0)
                    throw new InvalidOperationException("The page was deleted from its document.");
                return i + 1;
            }
        }

        internal PdfPage PdfPage => Document.Work.Pages[Number - 1];

        public Rotation Rotate
        {
            get
            {
                int degrees = ((PdfPage.Rotate % 360) + 360) % 360;
                return (Rotation)(degrees / 90);
            }
            set
            {
                PdfPage.Rotate = (int)value * 90;
                Document.Changed();
            }
        }

        /// <summary>
        /// Read-only in this stub, unlike Aspose.Pdf, where Page.MediaBox also has a setter.
        /// </summary>
        public Rectangle MediaBox => new Rectangle(PdfPage.MediaBox);

        /// <summary>
        /// Write-only in this stub, unlike Aspose.Pdf, where Page.CropBox can also be read; to read
        /// the visible area here, use Rect.
        /// </summary>
        public Rectangle CropBox
        {
            set
            {
                PdfPage.CropBox = value.ToPdf();
                Document.Changed();
            }
        }

        /// <summary>The visible page area (crop box within the media box), not rotated.</summary>
        public Rectangle Rect => new Rectangle(VisibleBox(PdfPage));

        internal static PdfRectangle VisibleBox(PdfPage page)
        {
            var media = page.MediaBox;
            if (!page.Elements.ContainsKey("/CropBox"))
                return media;
            var crop = page.CropBox;
            double x1 = Math.Max(media.X1, crop.X1), y1 = Math.Max(media.Y1, crop.Y1);
            double x2 = Math.Min(media.X2, crop.X2), y2 = Math.Min(media.Y2, crop.Y2);
            return x2 > x1 && y2 > y1 ? new PdfRectangle(new XPoint(x1, y1), new XPoint(x2, y2)) : media;
        }

        public void SetPageSize(double width, double height)
        {
            var page = PdfPage;
            page.MediaBox = new PdfRectangle(new XPoint(0, 0), new XPoint(width, height));
            if (page.Elements.ContainsKey("/CropBox"))
                page.CropBox = page.MediaBox;
            Document.Changed();
        }

        public PageInfo PageInfo { get; } = new PageInfo();

        public Paragraphs Paragraphs
        {
            get
            {
                Document.Changed();
                return paragraphs;
            }
        }

        public Resources Resources => new Resources(this);

        /// <summary>Puts the page text (pdftotext, reading order) into the absorber.</summary>
        public void Accept(Text.TextAbsorber absorber)
        {
            absorber.Text = Poppler.PageText(Document.SnapshotFile, Number, false);
        }

        public void AddStamp(Stamp stamp)
        {
            using (var gfx = OpenDisplayGraphics(out double width, out double height))
                stamp.Draw(gfx, width, height);
            Document.Changed();
        }

        /// <summary>
        /// An XGraphics drawing on the page in display coordinates: origin at the top left of the visible
        /// area as shown (page rotation applied), y downwards, in points.
        /// </summary>
        internal XGraphics OpenDisplayGraphics(out double width, out double height)
        {
            var page = PdfPage;
            var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            // PDFsharp maps a point (x, y) to PDF user space (x, pageHeight - y).
            double mh = gfx.PageSize.Height;
            var box = VisibleBox(page);
            double x1 = box.X1, y1 = box.Y1, x2 = box.X2, y2 = box.Y2;
            XMatrix m;
            switch ((int)Rotate)
            {
                case 1:
                    m = new XMatrix(0, -1, 1, 0, x1, mh - y1);
                    width = box.Height; height = box.Width;
                    break;
                case 2:
                    m = new XMatrix(-1, 0, 0, -1, x2, mh - y1);
                    width = box.Width; height = box.Height;
                    break;
                case 3:
                    m = new XMatrix(0, 1, -1, 0, x2, mh - y2);
                    width = box.Height; height = box.Width;
                    break;
                default:
                    m = new XMatrix(1, 0, 0, 1, x1, mh - y2);
                    width = box.Width; height = box.Height;
                    break;
            }
            gfx.MultiplyTransform(m);
            return gfx;
        }

        /// <summary>Draws the paragraphs added since the last save (pictures, one below the other).</summary>
        internal void LayOutParagraphs()
        {
            if (paragraphs.Items.Count == 0)
                return;
            var items = new List<Image>(paragraphs.Items);
            paragraphs.Items.Clear();
            using (var gfx = OpenDisplayGraphics(out double width, out double height))
            {
                var margin = PageInfo.Margin;
                double top = margin.Top;
                foreach (var image in items)
                    top += image.Draw(gfx, margin.Left, top, width - margin.Left - margin.Right, height - top - margin.Bottom);
            }
            Document.Changed();
        }

        /// <summary>
        /// Empty in this stub, unlike Aspose.Pdf, where Page.FreeMemory releases memory that the
        /// page holds.
        /// </summary>
        public void FreeMemory()
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class PageInfo
    {
        public MarginInfo Margin { get; } = new MarginInfo();
    }

    public sealed class MarginInfo
    {
        public double Left { get; set; } = 90;
        public double Right { get; set; } = 90;
        public double Top { get; set; } = 72;
        public double Bottom { get; set; } = 72;
    }

    public sealed class Paragraphs
    {
        internal readonly List<Image> Items = new List<Image>();

        /// <summary>
        /// Takes only pictures here, because this stub has no other paragraph type; Aspose.Pdf's
        /// Paragraphs.Add accepts any paragraph, such as a text fragment or a table.
        /// </summary>
        public void Add(Image paragraph)
        {
            Items.Add(paragraph);
        }
    }

    /// <summary>A picture paragraph: drawn when the document is saved, scaled to fit the page area within the margins.</summary>
    public sealed class Image
    {
        /// <summary>
        /// The only picture source this stub reads; Aspose.Pdf's Image also takes a File path and
        /// fixed sizes (FixWidth, FixHeight), none of which exist here.
        /// </summary>
        public Stream ImageStream { get; set; }

        /// <summary>Draws the picture at (left, top), fitted into the area, and returns the height used.</summary>
        internal double Draw(XGraphics gfx, double left, double top, double areaWidth, double areaHeight)
        {
            using (var image = Pictures.Load(ExternalTools.ReadAll(ImageStream)))
            {
                double w = image.PointWidth, h = image.PointHeight;
                double scale = Math.Min(areaWidth / w, areaHeight / h);
                if (scale > 0 && !double.IsInfinity(scale))
                {
                    w *= scale;
                    h *= scale;
                }
                gfx.DrawImage(image, left, top, w, h);
                return h;
            }
        }
    }

    public sealed class Resources
    {
        readonly Page page;

        internal Resources(Page page)
        {
            this.page = page;
        }

        /// <summary>The images of the page (pdfimages), 1-based.</summary>
        public XImageCollection Images => new XImageCollection(page);
    }

    public sealed class XImageCollection
    {
        readonly List<XImage> images = new List<XImage>();

        internal XImageCollection(Page page)
        {
            string dir = ExternalTools.NewTempDir();
            try
            {
                foreach (string file in Poppler.PageImages(page.Document.SnapshotFile, page.Number, dir))
                    images.Add(new XImage(File.ReadAllBytes(file)));
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        public int Count => images.Count;

        public XImage this[int index] => images[index - 1];
    }

    public sealed class XImage
    {
        readonly byte[] png;

        internal XImage(byte[] png)
        {
            this.png = png;
        }

        /// <summary>Writes the image in the given format.</summary>
        public void Save(Stream stream, System.Drawing.Imaging.ImageFormat format)
        {
            if (format.Guid == System.Drawing.Imaging.ImageFormat.Png.Guid)
            {
                stream.Write(png, 0, png.Length);
                return;
            }
            using (var image = System.Drawing.Image.FromStream(new MemoryStream(png)))
                Pictures.SaveAs(image, stream, format);
        }
    }
}
