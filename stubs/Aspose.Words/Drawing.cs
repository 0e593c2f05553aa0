// Stand-in for Aspose.Words.Drawing (Shape, ImageData, ImageType, ImageSize).
// Backed by DocumentFormat.OpenXml: a shape is a w:drawing (DrawingML picture or text box), a member of a
// DrawingML group, or a VML v:shape; its picture is the image part its a:blip / v:imagedata points at.
// System.Drawing reads the picture's pixel size.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Stubs;

namespace Aspose.Words.Drawing
{
    /// <summary>
    /// Pict, Eps, WebP and Svg are absent here, so such pictures report Unknown through Detect,
    /// unlike Aspose.Words, whose ImageType names them.
    /// </summary>
    public enum ImageType { NoImage, Unknown, Emf, Wmf, Jpeg, Png, Bmp, Gif }

    /// <summary>
    /// Only the pixel size is kept here; the Aspose.Words ImageSize also gives the size in points
    /// and the horizontal and vertical resolution.
    /// </summary>
    public class ImageSize
    {
        internal ImageSize(int widthPixels, int heightPixels)
        {
            WidthPixels = widthPixels;
            HeightPixels = heightPixels;
        }

        public int WidthPixels { get; }
        public int HeightPixels { get; }
    }

    public class Shape : Node
    {
        private const string Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        private const string V = "urn:schemas-microsoft-com:vml";
        private const double EmuPerPoint = 12700;

        internal readonly Document Doc;
        internal readonly OpenXmlElement Element;   // w:drawing, pic:pic / wps:wsp in a group, or v:shape
        internal readonly OpenXmlPart Part;         // the part whose relationships the shape uses
        private readonly OpenXmlElement drawing;    // the w:drawing holding it (null for VML)

        private Shape(Document doc, OpenXmlElement element, OpenXmlElement drawing, OpenXmlPart part)
        {
            Doc = doc;
            Element = element;
            this.drawing = drawing;
            Part = part;
        }

        /// <summary>Shapes under root in document order; VML fallbacks of DrawingML content are skipped.</summary>
        internal static IEnumerable<Shape> Find(Document doc, OpenXmlElement root, OpenXmlPart part)
        {
            foreach (var e in root.ChildElements)
            {
                if (e.LocalName == "Fallback" && e.NamespaceUri == Mc)
                    continue;
                if (e is DocumentFormat.OpenXml.Wordprocessing.Drawing)
                {
                    var group = Descend(e, "wgp").FirstOrDefault();
                    if (group == null)
                        yield return new Shape(doc, e, e, part);
                    else
                        foreach (var member in Descend(group, "pic", "wsp"))
                            yield return new Shape(doc, member, e, part);
                }
                else if (e.LocalName == "shape" && e.NamespaceUri == V)
                    yield return new Shape(doc, e, null, part);
                foreach (var inner in Find(doc, e, part))
                    yield return inner;
            }
        }

        /// <summary>Descendants with one of the local names, not looking into text box content or fallbacks.</summary>
        internal static IEnumerable<OpenXmlElement> Descend(OpenXmlElement root, params string[] names)
        {
            foreach (var e in root.ChildElements)
            {
                if (e.LocalName == "txbxContent" || e.LocalName == "textbox" || (e.LocalName == "Fallback" && e.NamespaceUri == Mc))
                    continue;
                if (names.Contains(e.LocalName))
                    yield return e;
                foreach (var d in Descend(e, names))
                    yield return d;
            }
        }

        public ImageData ImageData => new ImageData(this);

        /// <summary>
        /// A shape that only links its picture gives false here, because ImageBytes is then null;
        /// in Aspose.Words HasImage is also true for a linked image.
        /// </summary>
        public bool HasImage => ImageData.ImageBytes != null;

        public SizeF SizeInPoints => new SizeF((float)Width, (float)Height);

        public double Width
        {
            get => GetSize(true);
            set => SetSize(true, value);
        }

        public double Height
        {
            get => GetSize(false);
            set => SetSize(false, value);
        }

        /// <summary>Floating DrawingML shapes go behind the text (wp:anchor behindDoc); VML shapes get a negative z-index.</summary>
        public bool BehindText
        {
            // This stub has only a setter; in Aspose.Words BehindText can also be read.
            set
            {
                if (drawing != null)
                {
                    if (drawing.FirstChild?.LocalName == "anchor")
                        SetAttr(drawing.FirstChild, "behindDoc", value ? "1" : "0");
                }
                else
                    SetStyleValue("z-index", value ? "-251658240" : "251658240");
                Doc.Changed();
            }
        }

        public override void Remove()
        {
            var target = drawing == Element ? drawing : Element;
            if (target.Parent?.LocalName == "Choice" && target.Parent.NamespaceUri == Mc && target.Parent.Parent != null)
                target = target.Parent.Parent;
            else if (target.Parent?.LocalName == "pict")
                target = target.Parent;
            target.Remove();
            Doc.Changed();
        }

        // DrawingML: the wp:extent of the drawing, or for a group member its a:xfrm scaled by the group.
        private double GetSize(bool width)
        {
            string axis = width ? "cx" : "cy";
            if (drawing == null)
                return VmlLength(StyleValue(width ? "width" : "height"));
            if (drawing == Element)
                return ParseLong(GetAttr(Extent(), axis)) / EmuPerPoint;
            return ParseLong(GetAttr(OwnExt(), axis)) * GroupScale(axis) / EmuPerPoint;
        }

        private void SetSize(bool width, double points)
        {
            string axis = width ? "cx" : "cy";
            if (drawing == null)
                SetStyleValue(width ? "width" : "height", points.ToString("0.##", CultureInfo.InvariantCulture) + "pt");
            else if (drawing == Element)
            {
                string emu = ((long)Math.Round(points * EmuPerPoint)).ToString(CultureInfo.InvariantCulture);
                SetAttr(Extent(), axis, emu);
                var main = Descend(drawing, "graphicData").FirstOrDefault()?.FirstChild;
                var ext = main == null ? null : OwnExt(main);
                if (ext != null)
                    SetAttr(ext, axis, emu);
            }
            else
                SetAttr(OwnExt(), axis, ((long)Math.Round(points * EmuPerPoint / GroupScale(axis))).ToString(CultureInfo.InvariantCulture));
            Doc.Changed();
        }

        private OpenXmlElement Extent() => drawing.FirstChild?.ChildElements.FirstOrDefault(c => c.LocalName == "extent");

        private OpenXmlElement OwnExt(OpenXmlElement shape = null) =>
            Descend(shape ?? Element, "xfrm").FirstOrDefault()?.ChildElements.FirstOrDefault(c => c.LocalName == "ext");

        private double GroupScale(string axis)
        {
            var groupXfrm = Descend(drawing, "wgp").First().ChildElements.FirstOrDefault(c => c.LocalName == "grpSpPr")?
                .ChildElements.FirstOrDefault(c => c.LocalName == "xfrm");
            double child = ParseLong(GetAttr(groupXfrm?.ChildElements.FirstOrDefault(c => c.LocalName == "chExt"), axis));
            return child > 0 ? ParseLong(GetAttr(Extent(), axis)) / child : 1;
        }

        private string StyleValue(string name)
        {
            var m = Regex.Match(GetAttr(Element, "style") ?? "", @"(?:^|;)\s*" + name + @"\s*:\s*([^;]*)");
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        private void SetStyleValue(string name, string value)
        {
            var parts = (GetAttr(Element, "style") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(p => p.Split(':')[0].Trim() != name).ToList();
            parts.Add(name + ":" + value);
            SetAttr(Element, "style", string.Join(";", parts));
        }

        private static double VmlLength(string text)
        {
            var m = Regex.Match(text ?? "", @"^(-?[0-9.]+)\s*([a-z]*)$");
            if (!m.Success) return 0;
            double v = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            switch (m.Groups[2].Value)
            {
                case "in": return v * 72;
                case "cm": return v * 72 / 2.54;
                case "mm": return v * 72 / 25.4;
                case "pc": return v * 12;
                case "pt": return v;
                default: return v * 0.75; // px
            }
        }

        private static long ParseLong(string s) => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? v : 0;

        private static string GetAttr(OpenXmlElement e, string localName)
        {
            if (e == null) return null;
            var a = e.GetAttributes().FirstOrDefault(x => x.LocalName == localName && x.NamespaceUri == "");
            return a.LocalName == null ? null : a.Value;
        }

        private static void SetAttr(OpenXmlElement e, string localName, string value)
        {
            if (e != null)
                e.SetAttribute(new OpenXmlAttribute("", localName, "", value));
        }
    }

    public class ImageData
    {
        private const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private readonly Shape shape;
        private readonly OpenXmlElement image;   // a:blip or v:imagedata

        internal ImageData(Shape shape)
        {
            this.shape = shape;
            image = Shape.Descend(shape.Element, "blip", "imagedata").FirstOrDefault();
        }

        // The relationship id of the embedded picture (r:embed, r:id or o:relid), null when linked or absent.
        private OpenXmlAttribute? RelAttribute()
        {
            if (image == null) return null;
            foreach (var a in image.GetAttributes())
                if ((a.NamespaceUri == R && (a.LocalName == "embed" || a.LocalName == "id")) || a.LocalName == "relid")
                    return a;
            return null;
        }

        private ImagePart Part()
        {
            var rel = RelAttribute();
            return rel == null ? null : shape.Part.Parts.FirstOrDefault(p => p.RelationshipId == rel.Value.Value).OpenXmlPart as ImagePart;
        }

        /// <summary>The bytes of the embedded picture; null when the shape has none (or only links one).</summary>
        public byte[] ImageBytes
        {
            get
            {
                var part = Part();
                if (part == null) return null;
                using (var s = part.GetStream(FileMode.Open, FileAccess.Read))
                    return ExternalTools.ReadAll(s);
            }
        }

        public ImageType ImageType => Detect(ImageBytes);

        public ImageSize ImageSize
        {
            get
            {
                var bytes = ImageBytes;
                if (bytes == null) return new ImageSize(0, 0);
                using (var img = Image.FromStream(new MemoryStream(bytes), false, false))
                    return new ImageSize(img.Width, img.Height);
            }
        }

        public Image ToImage() => Image.FromStream(new MemoryStream(ImageBytes));

        /// <summary>Puts the picture in a new image part for this shape only; the old part goes on save if nothing else uses it.</summary>
        public void SetImage(Stream stream)
        {
            var bytes = ExternalTools.ReadAll(stream);
            var rel = RelAttribute().Value;
            string contentType = ExternalTools.ImageContentType(bytes) ?? throw new ArgumentException("Unsupported image format.");
            var part = shape.Part.AddNewPart<ImagePart>(contentType, null);
            using (var data = new MemoryStream(bytes))
                part.FeedData(data);
            var old = Part();
            string id = shape.Part.GetIdOfPart(part);
            image.SetAttribute(new OpenXmlAttribute(rel.Prefix, rel.LocalName, rel.NamespaceUri, id));
            // The VML fallback of the same shape (mc:AlternateContent) shows the same picture: point it at the new one too.
            var alternate = image.Ancestors().FirstOrDefault(e => e.LocalName == "AlternateContent");
            foreach (var e in alternate?.Descendants() ?? Enumerable.Empty<OpenXmlElement>())
                foreach (var a in e.GetAttributes().Where(WordImport.IsRelAttribute).ToList())
                    if (old != null && shape.Part.Parts.FirstOrDefault(p => p.RelationshipId == a.Value).OpenXmlPart == old)
                        e.SetAttribute(new OpenXmlAttribute(a.Prefix, a.LocalName, a.NamespaceUri, id));
            shape.Doc.Changed();
        }

        private static ImageType Detect(byte[] b)
        {
            if (b == null || b.Length == 0) return ImageType.NoImage;
            switch (ExternalTools.ImageContentType(b))
            {
                case "image/jpeg": return ImageType.Jpeg;
                case "image/png": return ImageType.Png;
                case "image/gif": return ImageType.Gif;
                case "image/bmp": return ImageType.Bmp;
                case "image/x-emf": return ImageType.Emf;
                case "image/x-wmf": return ImageType.Wmf;
                default: return ImageType.Unknown;
            }
        }
    }
}
