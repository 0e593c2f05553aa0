// Stand-in support for Aspose.Words Document.AppendDocument (KeepSourceFormatting).
// Backed by DocumentFormat.OpenXml: copies the source body into the destination package with the parts it
// points at (pictures, headers, footers, charts, links), its styles (renamed where they clash), its lists,
// and fresh drawing and bookmark ids; the source sections follow the destination's as new sections.
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Wp = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    internal static class WordImport
    {
        private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        // Schema order of run and paragraph properties, used when source defaults are merged into a style.
        private static readonly string[] RunOrder = { "rStyle", "rFonts", "b", "bCs", "i", "iCs", "caps", "smallCaps", "strike", "dstrike", "outline", "shadow", "emboss", "imprint", "noProof", "snapToGrid", "vanish", "webHidden", "color", "spacing", "w", "kern", "position", "sz", "szCs", "highlight", "u", "effect", "bdr", "shd", "fitText", "vertAlign", "rtl", "cs", "em", "lang", "eastAsianLayout", "specVanish", "oMath" };
        private static readonly string[] ParaOrder = { "pStyle", "keepNext", "keepLines", "pageBreakBefore", "framePr", "widowControl", "numPr", "suppressLineNumbers", "pBdr", "shd", "tabs", "suppressAutoHyphens", "kinsoku", "wordWrap", "overflowPunct", "topLinePunct", "autoSpaceDE", "autoSpaceDN", "bidi", "adjustRightInd", "snapToGrid", "spacing", "ind", "contextualSpacing", "mirrorIndents", "suppressOverlap", "jc", "textDirection", "textAlignment", "textboxTightWrap", "outlineLvl", "divId", "cnfStyle", "rPr", "sectPr", "pPrChange" };

        internal static bool IsRelAttribute(OpenXmlAttribute a) => a.NamespaceUri == R || a.LocalName == "relid";

        /// <summary>
        /// Footnote and comment references are copied with their ids as they stand, and the parts
        /// holding their text are not brought over, unlike Aspose.Words, which imports footnotes
        /// and comments with the appended content.
        /// </summary>
        public static void Append(WordprocessingDocument dst, WordprocessingDocument src)
        {
            var dMain = dst.MainDocumentPart;
            var sMain = src.MainDocumentPart;
            var dBody = dMain.Document.Body;
            var items = src.MainDocumentPart.Document.Body.ChildElements.Select(e => e.CloneNode(true)).ToList();

            // Source lists get ids above the destination's; numbering is copied after the styles that link to it.
            int numOffset = dMain.NumberingDefinitionsPart?.Numbering?.Elements<Wp.NumberingInstance>().Select(n => n.NumberID?.Value ?? 0).DefaultIfEmpty(0).Max() ?? 0;
            var styleMap = ImportStyles(dMain, sMain, numOffset, out string defaultParagraph, out string defaultTable);
            ImportNumbering(dMain, sMain, styleMap, numOffset);

            var relMap = new Dictionary<string, string>();
            int docPrId = dMain.Document.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>()
                .Select(d => (int)(d.Id?.Value ?? 0)).DefaultIfEmpty(0).Max();
            int bookmarkOffset = dMain.Document.Descendants<Wp.BookmarkStart>()
                .Select(b => int.TryParse(b.Id?.Value, out int v) ? v : 0).DefaultIfEmpty(-1).Max() + 1;
            foreach (var item in items)
                foreach (var e in item.Descendants().Prepend(item).ToList())
                {
                    foreach (var a in e.GetAttributes().Where(IsRelAttribute).ToList())
                        e.SetAttribute(new OpenXmlAttribute(a.Prefix, a.LocalName, a.NamespaceUri, MapRelationship(a.Value, sMain, dMain, relMap)));
                    if (e.NamespaceUri == W && (e.LocalName == "pStyle" || e.LocalName == "rStyle" || e.LocalName == "tblStyle"))
                    {
                        var val = e.GetAttribute("val", W);
                        if (val.Value != null && styleMap.TryGetValue(val.Value, out string mapped))
                            e.SetAttribute(new OpenXmlAttribute(val.Prefix, "val", W, mapped));
                    }
                    else if (e is Wp.NumberingId numId && numId.Val != null && numId.Val.Value > 0)
                        numId.Val = numId.Val.Value + numOffset;
                    else if (e is DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties docPr)
                        docPr.Id = (uint)++docPrId;
                    else if (e is Wp.BookmarkStart bs && int.TryParse(bs.Id?.Value, out int bsId))
                        bs.Id = (bsId + bookmarkOffset).ToString();
                    else if (e is Wp.BookmarkEnd be && int.TryParse(be.Id?.Value, out int beId))
                        be.Id = (beId + bookmarkOffset).ToString();
                    else if (e is Wp.Paragraph p && defaultParagraph != null && p.ParagraphProperties?.ParagraphStyleId == null)
                        (p.ParagraphProperties ?? (p.ParagraphProperties = new Wp.ParagraphProperties())).ParagraphStyleId = new Wp.ParagraphStyleId { Val = defaultParagraph };
                    else if (e is Wp.Table t && defaultTable != null && t.GetFirstChild<Wp.TableProperties>()?.TableStyle == null)
                    {
                        var tblPr = t.GetFirstChild<Wp.TableProperties>() ?? t.PrependChild(new Wp.TableProperties());
                        tblPr.TableStyle = new Wp.TableStyle { Val = defaultTable };
                    }
                }

            // The destination's last section is closed by a paragraph holding its settings; the source's
            // sections follow it, the source's last one becoming the document's last.
            var lastSect = dBody.Elements<Wp.SectionProperties>().LastOrDefault();
            if (lastSect != null) lastSect.Remove();
            else lastSect = new Wp.SectionProperties();
            var last = dBody.LastChild as Wp.Paragraph;
            if (last == null || last.ParagraphProperties?.SectionProperties != null)
                last = dBody.AppendChild(new Wp.Paragraph());
            (last.ParagraphProperties ?? (last.ParagraphProperties = new Wp.ParagraphProperties())).SectionProperties = lastSect;
            foreach (var item in items)
                dBody.Append(item);
        }

        /// <summary>The destination id of a source relationship: the part is copied (with its own parts), or the external link re-added.</summary>
        private static string MapRelationship(string id, OpenXmlPart src, OpenXmlPart dst, Dictionary<string, string> map)
        {
            if (map.TryGetValue(id, out string mapped))
                return mapped;
            mapped = id;
            var part = src.Parts.FirstOrDefault(p => p.RelationshipId == id).OpenXmlPart;
            if (part != null)
                mapped = dst.GetIdOfPart(dst.AddPart(part));
            else if (src.HyperlinkRelationships.FirstOrDefault(r => r.Id == id) is HyperlinkRelationship link)
                mapped = dst.AddHyperlinkRelationship(link.Uri, link.IsExternal).Id;
            else if (src.ExternalRelationships.FirstOrDefault(r => r.Id == id) is ExternalRelationship ext)
                mapped = dst.AddExternalRelationship(ext.RelationshipType, ext.Uri).Id;
            map[id] = mapped;
            return mapped;
        }

        /// <summary>
        /// Copies the source styles. A style whose id exists in the destination with other formatting (or when
        /// the document defaults differ) is copied under a new id; with differing defaults the source defaults
        /// are folded into the source's base paragraph styles, and paragraphs and tables without a style get the
        /// source default style explicitly (returned in defaultParagraph / defaultTable).
        /// </summary>
        private static Dictionary<string, string> ImportStyles(MainDocumentPart dMain, MainDocumentPart sMain, int numOffset, out string defaultParagraph, out string defaultTable)
        {
            var map = new Dictionary<string, string>();
            defaultParagraph = defaultTable = null;
            var sStyles = sMain.StyleDefinitionsPart?.Styles;
            if (sStyles == null)
                return map;
            var dPart = dMain.StyleDefinitionsPart ?? dMain.AddNewPart<StyleDefinitionsPart>();
            if (dPart.Styles == null)
                dPart.Styles = sStyles.DocDefaults == null ? new Wp.Styles() : new Wp.Styles(sStyles.DocDefaults.CloneNode(true));
            var dStyles = dPart.Styles;
            bool defaultsDiffer = (sStyles.DocDefaults?.OuterXml ?? "") != (dStyles.DocDefaults?.OuterXml ?? "");
            var dById = dStyles.Elements<Wp.Style>().Where(s => s.StyleId != null).GroupBy(s => s.StyleId.Value).ToDictionary(g => g.Key, g => g.First());
            var sIds = new HashSet<string>(sStyles.Elements<Wp.Style>().Where(s => s.StyleId != null).Select(s => s.StyleId.Value));
            var names = new HashSet<string>(dStyles.Elements<Wp.Style>().Select(s => s.StyleName?.Val?.Value).Where(n => n != null));
            var copies = new List<Wp.Style>();
            foreach (var s in sStyles.Elements<Wp.Style>().Where(s => s.StyleId != null))
            {
                string id = s.StyleId.Value;
                dById.TryGetValue(id, out Wp.Style d);
                if (d != null && !defaultsDiffer && d.OuterXml == s.OuterXml)
                {
                    map[id] = id;
                    continue;
                }
                var copy = (Wp.Style)s.CloneNode(true);
                if (d != null)
                {
                    int n = 0;
                    while (dById.ContainsKey(id + "_" + n) || sIds.Contains(id + "_" + n) || (copy.StyleName?.Val != null && names.Contains(copy.StyleName.Val.Value + "_" + n)))
                        n++;
                    copy.StyleId = id + "_" + n;
                    if (copy.StyleName?.Val != null)
                        copy.StyleName.Val = copy.StyleName.Val.Value + "_" + n;
                }
                if (copy.Default?.Value == true && dStyles.Elements<Wp.Style>().Any(x => x.Default?.Value == true && x.Type?.Value == copy.Type?.Value))
                    copy.Default = null;
                if (s.Default?.Value == true && defaultsDiffer)
                {
                    if (s.Type?.Value == Wp.StyleValues.Paragraph) defaultParagraph = copy.StyleId;
                    if (s.Type?.Value == Wp.StyleValues.Table) defaultTable = copy.StyleId;
                }
                map[id] = copy.StyleId;
                copies.Add(copy);
            }
            // A source default style that lands under another id than the destination's default must be named.
            foreach (var s in sStyles.Elements<Wp.Style>().Where(s => s.Default?.Value == true && s.StyleId != null && !defaultsDiffer))
            {
                var dDefault = dStyles.Elements<Wp.Style>().FirstOrDefault(x => x.Default?.Value == true && x.Type?.Value == s.Type?.Value);
                if (dDefault?.StyleId?.Value == map[s.StyleId.Value]) continue;
                if (s.Type?.Value == Wp.StyleValues.Paragraph) defaultParagraph = map[s.StyleId.Value];
                if (s.Type?.Value == Wp.StyleValues.Table) defaultTable = map[s.StyleId.Value];
            }
            var sDefaults = sStyles.DocDefaults;
            foreach (var copy in copies)
            {
                foreach (var e in copy.Descendants().Where(e => e.NamespaceUri == W && (e.LocalName == "basedOn" || e.LocalName == "next" || e.LocalName == "link")))
                {
                    var val = e.GetAttribute("val", W);
                    if (val.Value != null && map.TryGetValue(val.Value, out string mapped))
                        e.SetAttribute(new OpenXmlAttribute(val.Prefix, "val", W, mapped));
                }
                foreach (var numId in copy.Descendants<Wp.NumberingId>().Where(n => n.Val != null && n.Val.Value > 0))
                    numId.Val = numId.Val.Value + numOffset;
                if (defaultsDiffer && copy.BasedOn == null && copy.Type?.Value == Wp.StyleValues.Paragraph)
                {
                    var rPr = sDefaults?.RunPropertiesDefault?.RunPropertiesBaseStyle;
                    if (rPr != null && rPr.HasChildren)
                        Merge(copy.StyleRunProperties ?? (copy.StyleRunProperties = new Wp.StyleRunProperties()), rPr, RunOrder);
                    var pPr = sDefaults?.ParagraphPropertiesDefault?.ParagraphPropertiesBaseStyle;
                    if (pPr != null && pPr.HasChildren)
                        Merge(copy.StyleParagraphProperties ?? (copy.StyleParagraphProperties = new Wp.StyleParagraphProperties()), pPr, ParaOrder);
                }
                dStyles.Append(copy);
            }
            return map;
        }

        // Adds the defaults' properties that the style does not set, keeping schema order.
        private static void Merge(OpenXmlElement target, OpenXmlElement defaults, string[] order)
        {
            foreach (var c in defaults.ChildElements)
                if (!target.ChildElements.Any(x => x.LocalName == c.LocalName))
                    target.Append(c.CloneNode(true));
            var sorted = target.ChildElements.OrderBy(x => Array.IndexOf(order, x.LocalName) < 0 ? order.Length : Array.IndexOf(order, x.LocalName)).ToList();
            target.RemoveAllChildren();
            foreach (var c in sorted)
                target.Append(c);
        }

        /// <summary>Copies the source lists under new abstract ids and list ids raised by numOffset.</summary>
        private static void ImportNumbering(MainDocumentPart dMain, MainDocumentPart sMain, Dictionary<string, string> styleMap, int numOffset)
        {
            var sNum = sMain.NumberingDefinitionsPart?.Numbering;
            if (sNum == null)
                return;
            var dPart = dMain.NumberingDefinitionsPart ?? dMain.AddNewPart<NumberingDefinitionsPart>();
            if (dPart.Numbering == null)
                dPart.Numbering = new Wp.Numbering();
            var dNum = dPart.Numbering;
            int absOffset = dNum.Elements<Wp.AbstractNum>().Select(a => a.AbstractNumberId?.Value ?? 0).DefaultIfEmpty(-1).Max() + 1;
            var random = new Random();
            foreach (var a in sNum.Elements<Wp.AbstractNum>())
            {
                var copy = (Wp.AbstractNum)a.CloneNode(true);
                copy.AbstractNumberId = (copy.AbstractNumberId?.Value ?? 0) + absOffset;
                copy.Nsid = new Wp.Nsid { Val = random.Next(0x10000000, int.MaxValue).ToString("X8") };
                foreach (var e in copy.Descendants().Where(e => e.NamespaceUri == W && (e.LocalName == "styleLink" || e.LocalName == "numStyleLink" || e.LocalName == "pStyle")))
                {
                    var val = e.GetAttribute("val", W);
                    if (val.Value != null && styleMap.TryGetValue(val.Value, out string mapped))
                        e.SetAttribute(new OpenXmlAttribute(val.Prefix, "val", W, mapped));
                }
                var before = (OpenXmlElement)dNum.GetFirstChild<Wp.NumberingInstance>() ?? dNum.GetFirstChild<Wp.NumberingIdMacAtCleanup>();
                if (before != null) before.InsertBeforeSelf(copy);
                else dNum.Append(copy);
            }
            foreach (var n in sNum.Elements<Wp.NumberingInstance>())
            {
                var copy = (Wp.NumberingInstance)n.CloneNode(true);
                copy.NumberID = (copy.NumberID?.Value ?? 0) + numOffset;
                if (copy.AbstractNumId?.Val != null)
                    copy.AbstractNumId.Val = copy.AbstractNumId.Val.Value + absOffset;
                var mac = dNum.GetFirstChild<Wp.NumberingIdMacAtCleanup>();
                if (mac != null) mac.InsertBeforeSelf(copy);
                else dNum.Append(copy);
            }
        }
    }
}
