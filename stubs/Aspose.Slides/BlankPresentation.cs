// Stand-in support for Aspose.Slides' new Presentation(): builds with DocumentFormat.OpenXml the smallest valid
// PPTX (theme, one master with one blank layout, one blank 4:3 slide of 720 x 540 points).
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;

namespace Aspose.Slides
{
    internal static class BlankPresentation
    {
        private const string Ns = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" "
            + "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" "
            + "xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";

        private const string EmptyTree = "<p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/>"
            + "</p:nvGrpSpPr><p:grpSpPr/></p:spTree></p:cSld>";

        private static string Repeat(string s) => string.Concat(Enumerable.Repeat(s, 3));

        private static readonly string Theme = "<a:theme " + Ns + " name=\"Office\"><a:themeElements><a:clrScheme name=\"Office\">"
            + "<a:dk1><a:sysClr val=\"windowText\" lastClr=\"000000\"/></a:dk1><a:lt1><a:sysClr val=\"window\" lastClr=\"FFFFFF\"/></a:lt1>"
            + "<a:dk2><a:srgbClr val=\"44546A\"/></a:dk2><a:lt2><a:srgbClr val=\"E7E6E6\"/></a:lt2>"
            + "<a:accent1><a:srgbClr val=\"4472C4\"/></a:accent1><a:accent2><a:srgbClr val=\"ED7D31\"/></a:accent2>"
            + "<a:accent3><a:srgbClr val=\"A5A5A5\"/></a:accent3><a:accent4><a:srgbClr val=\"FFC000\"/></a:accent4>"
            + "<a:accent5><a:srgbClr val=\"5B9BD5\"/></a:accent5><a:accent6><a:srgbClr val=\"70AD47\"/></a:accent6>"
            + "<a:hlink><a:srgbClr val=\"0563C1\"/></a:hlink><a:folHlink><a:srgbClr val=\"954F72\"/></a:folHlink></a:clrScheme>"
            + "<a:fontScheme name=\"Office\"><a:majorFont><a:latin typeface=\"Calibri Light\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont>"
            + "<a:minorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme>"
            + "<a:fmtScheme name=\"Office\"><a:fillStyleLst>" + Repeat("<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>") + "</a:fillStyleLst>"
            + "<a:lnStyleLst>" + Repeat("<a:ln w=\"6350\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln>") + "</a:lnStyleLst>"
            + "<a:effectStyleLst>" + Repeat("<a:effectStyle><a:effectLst/></a:effectStyle>") + "</a:effectStyleLst>"
            + "<a:bgFillStyleLst>" + Repeat("<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>") + "</a:bgFillStyleLst>"
            + "</a:fmtScheme></a:themeElements></a:theme>";

        private const string Master = "<p:sldMaster " + Ns + ">" + "<p:cSld><p:bg><p:bgRef idx=\"1001\"><a:schemeClr val=\"bg1\"/></p:bgRef></p:bg>"
            + "<p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/></p:spTree></p:cSld>"
            + "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" "
            + "accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>"
            + "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>";

        private const string Layout = "<p:sldLayout " + Ns + " type=\"blank\" preserve=\"1\">"
            + "<p:cSld name=\"Blank\"><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/></p:spTree></p:cSld>"
            + "<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>";

        private const string Slide = "<p:sld " + Ns + ">" + EmptyTree + "<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>";

        private const string PresentationXml = "<p:presentation " + Ns + ">"
            + "<p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst>"
            + "<p:sldIdLst><p:sldId id=\"256\" r:id=\"rId2\"/></p:sldIdLst>"
            + "<p:sldSz cx=\"9144000\" cy=\"6858000\" type=\"screen4x3\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>";

        /// <summary>The package bytes of a new presentation.</summary>
        public static byte[] Create()
        {
            using (var ms = new MemoryStream())
            {
                using (var doc = PresentationDocument.Create(ms, DocumentFormat.OpenXml.PresentationDocumentType.Presentation))
                {
                    var pres = doc.AddPresentationPart();
                    var master = pres.AddNewPart<SlideMasterPart>("rId1");
                    var slide = pres.AddNewPart<SlidePart>("rId2");
                    var theme = master.AddNewPart<ThemePart>("rId2");
                    var layout = master.AddNewPart<SlideLayoutPart>("rId1");
                    layout.CreateRelationshipToPart(master, "rId1");
                    slide.CreateRelationshipToPart(layout, "rId1");
                    pres.CreateRelationshipToPart(theme, "rId3");
                    Feed(pres, PresentationXml);
                    Feed(master, Master);
                    Feed(layout, Layout);
                    Feed(slide, Slide);
                    Feed(theme, Theme);
                }
                return ms.ToArray();
            }
        }

        private static void Feed(OpenXmlPart part, string xml)
        {
            using (var data = new MemoryStream(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml)))
                part.FeedData(data);
        }
    }
}
