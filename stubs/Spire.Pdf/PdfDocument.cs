// Stand-in for Spire.Pdf: a thin layer over the Aspose.Pdf stand-in. Pages are copied as whole
// pages (a template drawn at the origin of a same-size page), and the result is saved as Word or
// Excel through the Aspose.Pdf stand-in's converters.
using System.Collections.Generic;
using System.Drawing;
using Spire.Pdf.Graphics;

namespace Spire.Pdf
{
    public enum FileFormat
    {
        DOC,
        DOCX,
        XLSX,
    }

    public class PdfDocument
    {
        public PdfDocument() : this(new Aspose.Pdf.Document()) { }

        public PdfDocument(string fileName) : this(new Aspose.Pdf.Document(fileName)) { }

        public PdfDocument(string fileName, string password) : this(new Aspose.Pdf.Document(fileName, password)) { }

        private PdfDocument(Aspose.Pdf.Document document)
        {
            Pages = new PdfPageCollection();
            foreach (var page in document.Pages)
                Pages.List.Add(new PdfPageBase(page));
        }

        public PdfPageCollection Pages { get; }

        public void SaveToFile(string fileName, FileFormat format)
        {
            using (var result = new Aspose.Pdf.Document())
            {
                foreach (var page in Pages.List)
                    result.Pages.Add(page.Source);
                if (format == FileFormat.XLSX)
                    result.Save(fileName, new Aspose.Pdf.ExcelSaveOptions());
                else
                    result.Save(fileName, new Aspose.Pdf.DocSaveOptions { Format = format == FileFormat.DOCX ? Aspose.Pdf.DocSaveOptions.DocFormat.DocX : Aspose.Pdf.DocSaveOptions.DocFormat.Doc });
            }
        }
    }

    public class PdfPageCollection
    {
        internal List<PdfPageBase> List { get; } = new List<PdfPageBase>();

        public int Count => List.Count;

        public PdfPageBase this[int index] => List[index];

        public PdfPageBase Add(SizeF size, PdfMargins margins)
        {
            var page = new PdfPageBase(size);
            List.Add(page);
            return page;
        }
    }

    public class PdfPageBase
    {
        internal PdfPageBase(Aspose.Pdf.Page source)
        {
            Source = source;
            Size = new SizeF((float)source.MediaBox.Width, (float)source.MediaBox.Height);
        }

        internal PdfPageBase(SizeF size)
        {
            Size = size;
        }

        /// <summary>The page whose content this page shows, if any.</summary>
        internal Aspose.Pdf.Page Source { get; set; }

        public SizeF Size { get; }

        public PdfTemplate CreateTemplate() => new PdfTemplate(Source);
    }

    public class PdfTemplate
    {
        private readonly Aspose.Pdf.Page source;

        internal PdfTemplate(Aspose.Pdf.Page source)
        {
            this.source = source;
        }

        /// <summary>Draws the page's content onto the target page; only a whole page at the origin is supported.</summary>
        public void Draw(PdfPageBase page, PointF location)
        {
            page.Source = source;
        }
    }
}

namespace Spire.Pdf.Graphics
{
    public class PdfMargins
    {
        public PdfMargins(float margin)
        {
        }
    }
}
