// Stand-in for Aspose.Slides (Presentation, LoadOptions, LoadFormat) and Aspose.Slides.Export (SaveFormat).
// Backed by DocumentFormat.OpenXml on the PPTX package (kept in memory); soffice turns .ppt into .pptx on load,
// .pptx into .ppt on save and renders PDF; PDFsharp picks the PDF pages of the requested slides; a saved PPTX is
// zipped anew with System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Stubs;
using SaveFormat = Aspose.Slides.Export.SaveFormat;

namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        Ppt,
        Pdf,
        Pptx,
    }
}

namespace Aspose.Slides
{
    public enum LoadFormat
    {
        /// <summary>The format is found from the file's content (PPTX package or PowerPoint 97 file).</summary>
        Auto,
    }

    /// <summary>
    /// Load settings. The default fonts are kept; when rendering, soffice's own font substitution
    /// (with the installed CJK fonts) stands in for missing fonts.
    /// </summary>
    public class LoadOptions
    {
        public LoadOptions() { }

        public LoadOptions(LoadFormat loadFormat) { }

        public string DefaultRegularFont { get; set; }

        public string DefaultAsianFont { get; set; }
    }

    public class Presentation : IDisposable
    {
        private MemoryStream _stream;
        private int _version;
        private int _pdfVersion = -1;
        private byte[] _pdf;

        internal PresentationDocument Document { get; private set; }
        internal PresentationPart Part => Document.PresentationPart;
        /// <summary>Parts of other presentations already copied here, mapped to their copies.</summary>
        internal readonly Dictionary<OpenXmlPart, OpenXmlPart> Imported = new Dictionary<OpenXmlPart, OpenXmlPart>();

        /// <summary>A new presentation with one blank slide (4:3, 720 x 540 points).</summary>
        public Presentation()
        {
            Open(BlankPresentation.Create());
        }

        public Presentation(string file) : this(file, new LoadOptions()) { }

        public Presentation(string file, LoadOptions loadOptions)
        {
            Open(File.ReadAllBytes(file));
        }

        public Presentation(Stream stream)
        {
            Open(ExternalTools.ReadAll(stream));
        }

        public SlideCollection Slides => new SlideCollection(this);

        public SlideSize SlideSize => new SlideSize(this);

        /// <summary>The distinct pictures of the slides, layouts and masters.</summary>
        public ImageCollection Images => new ImageCollection(this);

        public void Save(string fname, SaveFormat format)
        {
            File.WriteAllBytes(fname, Export(format, null));
        }

        public void Save(Stream stream, SaveFormat format)
        {
            byte[] data = Export(format, null);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>Saves only the given slides (1-based numbers), in the given order.</summary>
        public void Save(Stream stream, int[] slides, SaveFormat format)
        {
            byte[] data = Export(format, slides);
            stream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            Document?.Dispose();
            _stream?.Dispose();
            Document = null;
            _stream = null;
        }

        /// <summary>Marks the presentation as changed, so the next PDF is rendered anew.</summary>
        internal void Changed() => _version++;

        private void Open(byte[] data)
        {
            if (data.Length >= 4 && data[0] == 0xD0 && data[1] == 0xCF && data[2] == 0x11 && data[3] == 0xE0)
                data = ExternalTools.Soffice(data, "presentation.ppt", "pptx");
            else if (data.Length < 4 || data[0] != (byte)'P' || data[1] != (byte)'K')
                throw new InvalidDataException("The file is not a PowerPoint presentation.");
            _stream = new MemoryStream();
            _stream.Write(data, 0, data.Length);
            _stream.Position = 0;
            Document = PresentationDocument.Open(_stream, true);
            if (Part?.Presentation == null)
                throw new InvalidDataException("The package holds no presentation.");
        }

        /// <summary>The presentation as a PPTX package.</summary>
        internal byte[] ToPptx()
        {
            using (var ms = new MemoryStream())
            {
                using (var copy = Document.Clone(ms, true))
                    if (copy.DocumentType != DocumentFormat.OpenXml.PresentationDocumentType.Presentation)
                        copy.ChangeDocumentType(DocumentFormat.OpenXml.PresentationDocumentType.Presentation); // from .ppsx/.pptm
                return Rezip(ms.ToArray());
            }
        }

        /// <summary>
        /// Mono's package writer stores the relationship parts uncompressed; the entries deflated anew make the package
        /// about 5 KB smaller, so a deck whose pictures shrink a little does not grow from the packaging.
        /// </summary>
        private static byte[] Rezip(byte[] package)
        {
            using (var input = new ZipArchive(new MemoryStream(package), ZipArchiveMode.Read))
            using (var ms = new MemoryStream())
            {
                using (var output = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    foreach (var entry in input.Entries)
                        using (var from = entry.Open())
                        using (var to = output.CreateEntry(entry.FullName, CompressionLevel.Optimal).Open())
                            from.CopyTo(to);
                return ms.ToArray();
            }
        }

        private byte[] Export(SaveFormat format, int[] slides)
        {
            if (format == SaveFormat.Pptx)
                return ToPptx();
            if (format == SaveFormat.Ppt)
                return ExternalTools.Soffice(ToPptx(), "presentation.pptx", "ppt:MS PowerPoint 97");
            var all = Slides.Items;
            IEnumerable<int> pages;
            if (slides == null)
                pages = Enumerable.Range(0, all.Count).Where(i => !all[i].Hidden); // hidden slides are not shown
            else
            {
                foreach (int n in slides)
                    if (n < 1 || n > all.Count)
                        throw new ArgumentOutOfRangeException(nameof(slides), $"There is no slide {n}.");
                pages = slides.Select(n => n - 1);
            }
            return PickPages(RenderPdf(all.Count), pages.ToList());
        }

        /// <summary>Renders every slide, hidden ones included, one page each, with soffice.</summary>
        private byte[] RenderPdf(int slideCount)
        {
            if (_pdfVersion == _version && _pdf != null)
                return _pdf;
            if (slideCount == 0)
                throw new InvalidOperationException("The presentation has no slides.");
            byte[] pdf = ExternalTools.Soffice(ToPptx(), "presentation.pptx",
                "pdf:impress_pdf_Export:{\"ExportHiddenSlides\":{\"type\":\"boolean\",\"value\":\"true\"}}");
            int pages = ExternalTools.PdfPageCount(pdf);
            if (pages != slideCount)
                throw new InvalidOperationException($"soffice rendered {pages} pages for {slideCount} slides.");
            _pdf = pdf;
            _pdfVersion = _version;
            return pdf;
        }

        private static byte[] PickPages(byte[] pdf, List<int> pages)
        {
            using (var source = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import))
            {
                if (pages.SequenceEqual(Enumerable.Range(0, source.PageCount)))
                    return pdf;
                if (pages.Count == 0)
                    throw new InvalidOperationException("No slide to save.");
                using (var result = new PdfDocument())
                using (var ms = new MemoryStream())
                {
                    foreach (int i in pages)
                        result.AddPage(source.Pages[i]);
                    result.Save(ms, false);
                    return ms.ToArray();
                }
            }
        }
    }
}
