// Stand-in for Aspose.Words (Document, nodes, sections, page setup, styles, DocumentBuilder, ConvertUtil).
// Backed by DocumentFormat.OpenXml on a DOCX package held in memory; soffice (LibreOffice) converts
// other inputs (.doc, .rtf, .txt, ...) to DOCX on load, and DOCX to PDF/.doc on save and for PageCount.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Stubs;
using Wp = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    /// <summary>
    /// Only Doc, Docx and Pdf exist here; the Aspose.Words SaveFormat lists many more formats.
    /// </summary>
    public enum SaveFormat { Doc, Docx, Pdf }

    /// <summary>
    /// Only KeepSourceFormatting is defined here; Aspose.Words also has UseDestinationStyles and
    /// KeepDifferentStyles.
    /// </summary>
    public enum ImportFormatMode { KeepSourceFormatting }

    /// <summary>
    /// Only Shape is defined here; the Aspose.Words NodeType names every kind of node, such as
    /// Document, Section, Paragraph and Run.
    /// </summary>
    public enum NodeType { Shape }

    /// <summary>
    /// This Node declares only Remove. The Aspose.Words Node also gives its parent, node type,
    /// siblings and text.
    /// </summary>
    public abstract class Node
    {
        public abstract void Remove();
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> nodes;
        /// <summary>
        /// The nodes are copied into a list when the collection is made, so it does not follow
        /// later changes to the document. The NodeCollection of Aspose.Words is live.
        /// </summary>
        internal NodeCollection(IEnumerable<Node> nodes) { this.nodes = nodes.ToList(); }
        public int Count => nodes.Count;
        public Node this[int index] => nodes[index];
        public IEnumerator<Node> GetEnumerator() => nodes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Document
    {
        internal WordprocessingDocument Package;
        private int pageCount = -1;

        public Document() { Package = OpenPackage(BlankDocx()); }

        public Document(string fileName) { Package = Load(File.ReadAllBytes(fileName), Path.GetExtension(fileName)); }

        public Document(Stream stream) { Package = Load(ExternalTools.ReadAll(stream), null); }

        internal Wp.Body Body => Package.MainDocumentPart.Document.Body;

        /// <summary>Pages of the document as soffice lays it out (rendered to PDF once and cached).</summary>
        public int PageCount
        {
            get
            {
                if (pageCount < 0)
                    pageCount = ExternalTools.PdfPageCount(Convert("pdf"));
                return pageCount;
            }
        }

        public StyleCollection Styles => new StyleCollection(this);

        public SectionCollection Sections => new SectionCollection(ReadSections());

        public NodeCollection ChildNodes => new NodeCollection(ReadSections());

        public void RemoveAllChildren()
        {
            Body.RemoveAllChildren();
            Changed();
        }

        public Node GetChild(NodeType nodeType, int index, bool isDeep)
        {
            var nodes = GetChildNodes(nodeType, isDeep);
            // An index past the end gives null, as in Aspose.Words. A negative index passes this
            // test and throws in the list's indexer here, whereas Aspose.Words counts a negative
            // index from the end.
            return index < nodes.Count ? nodes[index] : null;
        }

        /// <summary>Shapes (DrawingML pictures, text boxes, group members and VML shapes) of the body, then of headers and footers.</summary>
        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            // nodeType and isDeep are not read: shapes at any depth are always returned. In
            // Aspose.Words, isDeep false limits the result to immediate children.
            var main = Package.MainDocumentPart;
            var shapes = Drawing.Shape.Find(this, main.Document.Body, main).ToList();
            foreach (var part in main.HeaderParts.Cast<OpenXmlPart>().Concat(main.FooterParts))
                shapes.AddRange(Drawing.Shape.Find(this, part.RootElement, part));
            return new NodeCollection(shapes);
        }

        public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            // importFormatMode is not read here; in Aspose.Words, KeepSourceFormatting makes the
            // appended content keep the source document's formatting.
            if (!srcDoc.Body.ChildElements.Any())
                return;
            Changed();
            if (Body.ChildElements.All(e => e is Wp.SectionProperties))
            {
                // Appending to an empty document gives exactly the source: take a copy of its whole package.
                var old = Package;
                Package = OpenPackage(srcDoc.ToDocx());
                old.Dispose();
                return;
            }
            WordImport.Append(Package, srcDoc.Package);
        }

        public void Save(string fileName)
        {
            string ext = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
            bool docx = ext == "" || ext == "docx" || ext == "docm" || ext == "dotx" || ext == "dotm";
            File.WriteAllBytes(fileName, docx ? ToDocx() : Convert(ext));
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            File.WriteAllBytes(fileName, saveFormat == SaveFormat.Doc ? Convert("doc") : ToDocx());
        }

        public void Save(Stream stream, Saving.PdfSaveOptions saveOptions)
        {
            ExternalTools.WriteAndRewind(stream, Convert(saveOptions.SofficeTarget()));
        }

        internal void Changed() { pageCount = -1; }

        /// <summary>The document as DOCX bytes; unreferenced pictures, headers and footers are dropped first.</summary>
        internal byte[] ToDocx()
        {
            var main = Package.MainDocumentPart;
            foreach (var part in main.HeaderParts.Cast<OpenXmlPart>().Concat(main.FooterParts).ToList())
                Prune(part);
            Prune(main);
            if (!Body.ChildElements.Any(e => !(e is Wp.SectionProperties)))
                Body.PrependChild(new Wp.Paragraph());
            var ms = new MemoryStream();
            using (Package.Clone(ms, true)) { }
            return ms.ToArray();
        }

        private static void Prune(OpenXmlPart part)
        {
            var used = new HashSet<string>(part.RootElement.Descendants().Prepend(part.RootElement)
                .SelectMany(e => e.GetAttributes()).Where(WordImport.IsRelAttribute).Select(a => a.Value));
            foreach (var pair in part.Parts.ToList())
                if ((pair.OpenXmlPart is ImagePart || pair.OpenXmlPart is HeaderPart || pair.OpenXmlPart is FooterPart) && !used.Contains(pair.RelationshipId))
                    part.DeletePart(pair.RelationshipId);
        }

        /// <summary>Converts the document with soffice to the given target ("pdf", "doc", ...) and returns the bytes.</summary>
        internal byte[] Convert(string target) => ExternalTools.Soffice(ToDocx(), "document.docx", target);

        private static WordprocessingDocument Load(byte[] bytes, string ext)
        {
            if (bytes.Length > 4 && bytes[0] == 'P' && bytes[1] == 'K')
            {
                try
                {
                    var doc = OpenPackage(bytes);
                    if (doc.MainDocumentPart?.Document?.Body != null)
                        return doc;
                }
                catch (Exception) { }
            }
            bool ole = bytes.Length > 4 && bytes[0] == 0xD0 && bytes[1] == 0xCF, zip = bytes.Length > 4 && bytes[0] == 'P' && bytes[1] == 'K';
            bool rtf = Encoding.ASCII.GetString(bytes, 0, Math.Min(5, bytes.Length)) == "{\\rtf";
            bool utf16 = bytes.Length > 1 && ((bytes[0] == 0xFF && bytes[1] == 0xFE) || (bytes[0] == 0xFE && bytes[1] == 0xFF));
            // Anything else is loaded as text only if it looks like text (no NUL bytes at its start).
            if (!ole && !zip && !rtf && !utf16 && bytes.Take(4096).Any(b => b == 0))
                throw new InvalidDataException("Unsupported file format.");
            if (string.IsNullOrEmpty(ext))
                ext = ole ? ".doc" : rtf ? ".rtf" : zip ? ".odt" : ".txt";
            return OpenPackage(ExternalTools.Soffice(bytes, "source" + ext.ToLowerInvariant(), "docx"));
        }

        private static WordprocessingDocument OpenPackage(byte[] bytes)
        {
            var ms = new MemoryStream();
            ms.Write(bytes, 0, bytes.Length);
            ms.Position = 0;
            return WordprocessingDocument.Open(ms, true);
        }

        /// <summary>A blank document: one empty paragraph, Letter page, Times New Roman 12 pt.</summary>
        private static byte[] BlankDocx()
        {
            var ms = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                main.Document = new Wp.Document(new Wp.Body(new Wp.Paragraph(), new Wp.SectionProperties(
                    new Wp.PageSize { Width = 12240U, Height = 15840U },
                    new Wp.PageMargin { Top = 1440, Bottom = 1440, Left = 1800U, Right = 1800U, Header = 720U, Footer = 720U, Gutter = 0U })));
                main.AddNewPart<StyleDefinitionsPart>().Styles = new Wp.Styles(
                    new Wp.DocDefaults(new Wp.RunPropertiesDefault(new Wp.RunPropertiesBaseStyle(
                        new Wp.RunFonts { Ascii = "Times New Roman", HighAnsi = "Times New Roman", EastAsia = "Times New Roman", ComplexScript = "Times New Roman" },
                        new Wp.FontSize { Val = "24" }, new Wp.FontSizeComplexScript { Val = "24" })), new Wp.ParagraphPropertiesDefault()),
                    new Wp.Style(new Wp.StyleName { Val = "Normal" }, new Wp.PrimaryStyle()) { Type = Wp.StyleValues.Paragraph, StyleId = "Normal", Default = true });
            }
            return ms.ToArray();
        }

        /// <summary>Splits the body into sections: each ends with a paragraph holding a sectPr, the last with the body's sectPr.</summary>
        private List<Section> ReadSections()
        {
            var sections = new List<Section>();
            var items = new List<OpenXmlElement>();
            foreach (var e in Body.ChildElements)
            {
                items.Add(e);
                var sectPr = e is Wp.SectionProperties s ? s : (e as Wp.Paragraph)?.ParagraphProperties?.SectionProperties;
                if (sectPr != null)
                {
                    sections.Add(new Section(this, items, sectPr));
                    items = new List<OpenXmlElement>();
                }
            }
            if (items.Count > 0)
                sections.Add(new Section(this, items, null));
            return sections;
        }
    }

    public class Section : Node
    {
        private readonly Document doc;
        private readonly List<OpenXmlElement> items;
        private readonly Wp.SectionProperties sectPr;

        internal Section(Document doc, List<OpenXmlElement> items, Wp.SectionProperties sectPr)
        {
            this.doc = doc;
            this.items = items;
            this.sectPr = sectPr;
        }

        public PageSetup PageSetup => new PageSetup(sectPr);

        public override void Remove()
        {
            foreach (var e in items)
                e.Remove();
            // The last section keeps its settings in the body: when it goes, the one before becomes last.
            var body = doc.Body;
            if (body.Elements<Wp.SectionProperties>().Any())
                return;
            var last = body.Elements<Wp.Paragraph>().LastOrDefault(p => p.ParagraphProperties?.SectionProperties != null);
            if (last != null)
            {
                var moved = last.ParagraphProperties.SectionProperties;
                moved.Remove();
                body.Append(moved);
            }
            doc.Changed();
        }
    }

    /// <summary>
    /// Only an indexer is offered here; the Aspose.Words SectionCollection also has Count,
    /// enumeration and methods to add and remove sections.
    /// </summary>
    public class SectionCollection
    {
        private readonly List<Section> sections;
        internal SectionCollection(List<Section> sections) { this.sections = sections; }
        public Section this[int index] => sections[index];
    }

    /// <summary>Page size and margins of a section, in points (defaults: Letter, 1 inch top/bottom, 1.25 inch left/right).</summary>
    public class PageSetup
    {
        private readonly Wp.SectionProperties sectPr;
        internal PageSetup(Wp.SectionProperties sectPr) { this.sectPr = sectPr; }

        private Wp.PageSize Size => sectPr?.GetFirstChild<Wp.PageSize>();
        private Wp.PageMargin Margin => sectPr?.GetFirstChild<Wp.PageMargin>();

        /// <summary>
        /// These values are read-only in this stub, while the PageSetup of Aspose.Words also lets
        /// page size and margins be set.
        /// </summary>
        public double PageWidth => (Size?.Width?.Value ?? 12240U) / 20.0;
        public double PageHeight => (Size?.Height?.Value ?? 15840U) / 20.0;
        public double TopMargin => (Margin?.Top?.Value ?? 1440) / 20.0;
        public double BottomMargin => (Margin?.Bottom?.Value ?? 1440) / 20.0;
        public double LeftMargin => (Margin?.Left?.Value ?? 1800U) / 20.0;
        public double RightMargin => (Margin?.Right?.Value ?? 1800U) / 20.0;
    }

    public class StyleCollection
    {
        private readonly Document doc;
        internal StyleCollection(Document doc) { this.doc = doc; }

        /// <summary>The document default run formatting (w:docDefaults).</summary>
        public Font DefaultFont => new Font(doc);
    }

    public class Font
    {
        private readonly Document doc;
        internal Font(Document doc) { this.doc = doc; }

        /// <summary>
        /// Name has no getter here; in Aspose.Words the default font's name can be read as well as
        /// set.
        /// </summary>
        public string Name
        {
            set
            {
                var fonts = Fonts();
                fonts.Ascii = fonts.HighAnsi = fonts.EastAsia = fonts.ComplexScript = value;
                fonts.AsciiTheme = null;
                fonts.HighAnsiTheme = null;
                fonts.EastAsiaTheme = null;
                fonts.ComplexScriptTheme = null;
                doc.Changed();
            }
        }

        private Wp.RunFonts Fonts()
        {
            var main = doc.Package.MainDocumentPart;
            var part = main.StyleDefinitionsPart ?? main.AddNewPart<StyleDefinitionsPart>();
            if (part.Styles == null) part.Styles = new Wp.Styles();
            var styles = part.Styles;
            var defaults = styles.DocDefaults ?? styles.PrependChild(new Wp.DocDefaults());
            var rPrDefault = defaults.RunPropertiesDefault ?? (defaults.RunPropertiesDefault = new Wp.RunPropertiesDefault());
            var rPr = rPrDefault.RunPropertiesBaseStyle ?? (rPrDefault.RunPropertiesBaseStyle = new Wp.RunPropertiesBaseStyle());
            return rPr.RunFonts ?? (rPr.RunFonts = new Wp.RunFonts());
        }
    }

    /// <summary>Writes text at a cursor that starts at the beginning of the document's first paragraph.</summary>
    public class DocumentBuilder
    {
        /// <summary>
        /// Writeln is the only writing method of this builder. The Aspose.Words DocumentBuilder
        /// also has Write, insertion methods and cursor moves, and keeps its own font and paragraph
        /// formatting.
        /// </summary>
        private readonly Document doc;
        private Wp.Paragraph current;   // the cursor is at the start of this paragraph

        public DocumentBuilder(Document doc) { this.doc = doc; }

        /// <summary>Inserts the text and a paragraph break at the cursor: a new paragraph (with the current one's formatting) before it.</summary>
        public void Writeln(string text)
        {
            var body = doc.Body;
            if (current == null || current.Parent != body)
                current = body.Elements<Wp.Paragraph>().FirstOrDefault() ?? body.PrependChild(new Wp.Paragraph());
            var paragraph = new Wp.Paragraph();
            if (current.ParagraphProperties != null)
            {
                var pPr = (Wp.ParagraphProperties)current.ParagraphProperties.CloneNode(true);
                pPr.SectionProperties = null;
                paragraph.ParagraphProperties = pPr;
            }
            if (!string.IsNullOrEmpty(text))
                paragraph.Append(new Wp.Run(new Wp.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
            current.InsertBeforeSelf(paragraph);
            doc.Changed();
        }
    }

    public static class ConvertUtil
    {
        public static double PointToInch(double points) => points / 72.0;
    }
}
