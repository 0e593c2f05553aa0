/*
 * Checks the PowerPoint jobs end to end. Each test builds its input with soffice, runs a converter
 * through the TestFiles helpers Run or Compress, and inspects the result with poppler tools or the
 * Open XML SDK. Deck writes a flat ODP in which slide n carries the heading "Slide n title". That
 * lets AssertSlidesInOrder tell which slides reached an output and in what order. Every test
 * starts in trial mode with MaxPage 5, so a 7-slide deck converted without a range is expected to
 * yield slides 1 to 5, and JobTests.Dispose restores any setting a test changes.
 */
using DocumentFormat.OpenXml.Packaging;
using PDFConvert.Common.BllConvert;
using PDFConvert.Common.Converters;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ValdeLia.Utility.SoftUtility;
using Xunit;
using static PDFConvert.Common.Tests.TestFiles;

namespace PDFConvert.Common.Tests
{
    public class PptJobsTests : JobTests
    {
        /// <summary>
        /// Built on first use and then shared by every test in the class, so the seven-slide .pptx
        /// and the three-photo deck are each made by soffice once per run; tests only read them.
        /// </summary>
        private static readonly Lazy<string> textDeck = new Lazy<string>(() => Deck(7, ".pptx"));
        private static readonly Lazy<string> photoDeck = new Lazy<string>(() => Deck(3, ".pptx", true));


        [Theory]
        [InlineData(".pptx", "2-3,1", true, new[] { 2, 3, 1 })]
        [InlineData(".ppt", null, false, new[] { 1, 2, 3, 4, 5 })]
        public void PPT2PdfSavesOnePagePerSelectedSlideInOrder(string ext, string pages, bool stamp, int[] slides)
        {
            // Only the .pptx case reuses the shared deck; the .ppt case builds its own seven-slide
            // deck.
            string deck = ext == ".pptx" ? textDeck.Value : Deck(7, ext);
            // The stamp flag is set in the setUp callback, after the converter is created but
            // before its page count and conversion run.
            var item = Run(ConvertFormat.PPT2Pdf, deck, pages, (c, i) => c.IsNeedToAddStamp = stamp);
            Assert.Equal(slides.Length, PageCount(item.FileConvertPath));
            // The .ppt case has no range, so it expects slides 1 to 5 of 7, the MaxPage cap that
            // JobTests sets.
            AssertSlidesInOrder(PdfText(item.FileConvertPath), slides, 7);
            string images = Tool("pdfimages", $"-list \"{item.FileConvertPath}\"");
            // pdfimages -list prints a header and then one row per image, starting with the page
            // number, the image number and the type. Counting rows of type image should give one
            // stamp per page when stamping is on and none otherwise, because the text deck holds
            // no pictures.
            Assert.Equal(stamp ? slides.Length : 0, images.Split('\n').Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\s*\d+\s+\d+\s+image\s")));
        }

        [Fact]
        public void PPT2TxtWritesTheTextOfTheSelectedSlides()
        {
            // The range 4,2 runs backwards, and the text must follow that order rather than the
            // deck's.
            AssertSlidesInOrder(File.ReadAllText(Run(ConvertFormat.PPT2Txt, textDeck.Value, "4,2").FileConvertPath), new[] { 4, 2 }, 7);
        }

        [Fact]
        public void PPT2HtmlWritesOneFileWithTheText()
        {
            // &#160; entities are turned into spaces so the search pattern "Slide 3 ", which ends
            // in a space, can match.
            string html = File.ReadAllText(Run(ConvertFormat.PPT2Html, textDeck.Value, "3").FileConvertPath).Replace("&#160;", " ");
            AssertSlidesInOrder(html, new[] { 3 }, 7);
        }

        [Fact]
        public void PPT2ImgWritesOnePicturePerSlide()
        {
            // Set explicitly so the .png names asserted below hold; Dispose puts the default back
            // afterwards.
            SystemInfos.Singleton.ImagesOutputFormat = "PNG";
            var item = Run(ConvertFormat.PPT2Img, textDeck.Value, "1-2");
            // The expected names are the source stem "deck" (Deck always writes deck.*) plus a
            // zero-based index, so slides 1-2 become deck_0 and deck_1.
            Assert.Equal(new[] { "deck_0.png", "deck_1.png" }, Directory.GetFiles(item.FileConvertPath).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void PPTCompressRecompressesThePicturesIntoASmallerFile()
        {
            // At quality 50, the three noisy 640 x 480 photos are expected to bring the file below
            // half the source size.
            var item = Compress(new PPTCompress(), photoDeck.Value, out string err, i => i.OfficeOptions.PPTCompressQuality = 50);
            Assert.Equal("", err);
            Assert.True(new FileInfo(item.FileConvertOutputPath).Length < new FileInfo(photoDeck.Value).Length / 2);
            using (var result = PresentationDocument.Open(item.FileConvertOutputPath, false))
            {
                var slides = result.PresentationPart.SlideParts.ToList();
                Assert.Equal(3, slides.Count);
                // Three slides with one photo each must still give exactly three pictures, so none
                // is dropped or duplicated.
                Assert.Equal(3, slides.SelectMany(s => s.ImageParts).Count());
                // Each picture must come out as a JPEG of 320 x 240, half of each side of the
                // photos Deck embeds; the GUID comparison checks the decoded format, not the
                // part's content type.
                foreach (var picture in slides.SelectMany(s => s.ImageParts))
                    using (var image = System.Drawing.Image.FromStream(picture.GetStream()))
                        Assert.Equal((ImageFormat.Jpeg.Guid, 320, 240), (image.RawFormat.Guid, image.Width, image.Height));
            }
        }

        [Fact]
        public void PPTCompressFailsWhenTheDeckCannotShrink()
        {
            // At quality 100 the test expects no gain, the converter's exact message, and "--" as
            // the estimated size.
            var item = Compress(new PPTCompress(), photoDeck.Value, out string err, i => i.OfficeOptions.PPTCompressQuality = 100);
            Assert.Equal(StatusType.Error, item.Status);
            Assert.Equal("错误信息:对不起!此文件已无法再压缩", err);
            Assert.Equal("--", item.FileEstimateSize);
        }

        [Fact]
        public void PPTCompressStoppedBeforeItsPicturesSavesNothing()
        {
            // The non-member handler runs once the job has started, when a user's stop can come.
            var item = Compress(new PPTCompress(), photoDeck.Value, out string err, i => SystemInfos.Singleton.ActionForNonmemberAchieve = c => { i.Status = StatusType.Stop; return true; });
            // The stop set by the handler must leave the status at Stop, the progress at 0 and no
            // small.pptx on disk.
            Assert.Equal(StatusType.Stop, item.Status);
            Assert.Equal(0, item.PersentValue);
            Assert.False(File.Exists(item.FileConvertOutputPath));
        }

        [Theory]
        [InlineData(true, ".pptx")]
        [InlineData(false, ".ppt")]
        public void Pdf2PPTWritesOneSlidePerSelectedPageWithItsText(bool newDocument, string ext)
        {
            // This switch picks the output format: the InlineData pairs true with .pptx and false
            // with .ppt.
            SystemInfos.Singleton.IsOutNewDocument = newDocument;
            // OwnBatchFolder is passed as setUp so the batch folder belongs to this process. The
            // range 5,2-3 stays within the 5-page trial cap, and the slides must follow the
            // range's order.
            var item = Run(ConvertFormat.Pdf2PPT, TextPdf, "5,2-3", OwnBatchFolder);
            Assert.Equal(ext, Path.GetExtension(item.FileConvertPath));
            // The presentation is rendered back to PDF so pdfinfo and pdftotext can count and read
            // its slides; the headings start with "Page" because they come from TextPdf.
            string pdf = ToPdf(item.FileConvertPath);
            Assert.Equal(3, PageCount(pdf));
            AssertSlidesInOrder(PdfText(pdf), new[] { 5, 2, 3 }, 7, "Page");
        }

        [Fact]
        public void Pdf2PPTMergesBatchesOfTwentyPages()
        {
            // Full permissions lift the MaxPage cap so all 23 pages convert; Dispose turns them
            // off again.
            SoftUtility.SoftInfo.AllPermissions = true;
            // The 23 pages split as 20 + 3, which gives the two batches of at most twenty.
            var item = Run(ConvertFormat.Pdf2PPT, FromText("long.txt", 23, ".pdf"), null, OwnBatchFolder);
            Assert.Equal(3, item.MaxConvertPages); // two batches and the merge
            string pdf = ToPdf(item.FileConvertPath);
            Assert.Equal(23, PageCount(pdf));
            // Each search pattern ends in a space, which keeps "Page 1 " from matching inside
            // "Page 12 " to "Page 19 ". That matters once a deck has more than nine slides.
            AssertSlidesInOrder(PdfText(pdf), Enumerable.Range(1, 23).ToArray(), 23, "Page");
        }

        [Fact]
        public void PageCountOfPresentationsIsTheSlideCount()
        {
            // A two-slide .ppt checks the older format separately from the shared seven-slide
            // .pptx.
            string ppt = Deck(2, ".ppt");
            Assert.Equal(7, ConvertFactory.CreateConvert(ConvertFormat.PPT2Pdf).GetPageCount(new ItemInfomation { SourceFilePath = textDeck.Value }));
            Assert.Equal(2, ConvertFactory.CreateConvert(ConvertFormat.PPT2Txt).GetPageCount(new ItemInfomation { SourceFilePath = ppt }));
            Assert.Equal(7, FPageNum.GetFilePageCount(textDeck.Value));
            Assert.Equal(2, FPageNum.GetFilePageCount(ppt));
            // A file named .pptx that holds plain text must give -1.
            string broken = Path.Combine(NewFolder(), "broken.pptx");
            File.WriteAllText(broken, "not a presentation");
            Assert.Equal(-1, FPageNum.GetFilePageCount(broken));
        }

        /// <summary>
        /// Pdf2PPT keeps its batch files in a temp folder named by the item's list index and deletes it at the end;
        /// an index of this process keeps test runs of other checkouts on the machine out of it.
        /// </summary>
        private static void OwnBatchFolder(AbstractConvert converter, ItemInfomation item) => item.FileIndex = System.Diagnostics.Process.GetCurrentProcess().Id;

        /// <summary>Asserts that the text holds the headings of the given slides in that order and no other's.</summary>
        private static void AssertSlidesInOrder(string text, int[] slides, int total, string word = "Slide")
        {
            // Finds the position of each requested heading in the text; -1 marks a heading that is
            // missing.
            var at = slides.Select(n => text.IndexOf($"{word} {n} ")).ToList();
            Assert.DoesNotContain(-1, at);
            // Positions taken in the order of slides must already be ascending. For example,
            // slides {2, 3, 1} need "Slide 2 " before "Slide 3 " before "Slide 1 ".
            Assert.Equal(at.OrderBy(i => i), at);
            // Every other number from 1 to total must be absent, so an extra slide fails the check
            // too.
            foreach (int n in Enumerable.Range(1, total).Except(slides))
                Assert.DoesNotContain($"{word} {n} ", text);
        }

        /// <summary>A deck made by soffice from a flat ODP; slide n reads "Slide n title 第n页", with a 640 x 480 JPEG photo when asked.</summary>
        private static string Deck(int slides, string ext, bool photos = false)
        {
            // Each deck gets its own folder, so decks that all use the name deck.* and their
            // soffice profiles don't collide.
            string folder = NewFolder();
            // Seeding each photo with its slide number gives every slide different pixels; without
            // photos a slide holds only its title frame.
            string Picture(int n) => !photos ? "" : "<draw:frame svg:x=\"1cm\" svg:y=\"5cm\" svg:width=\"16cm\" svg:height=\"12cm\"><draw:image><office:binary-data>"
                + System.Convert.ToBase64String(File.ReadAllBytes(Photo(640, 480, ImageFormat.Jpeg, ".jpg", n))) + "</office:binary-data></draw:image></draw:frame>";
            string pages = string.Concat(Enumerable.Range(1, slides).Select(n => $"<draw:page draw:name=\"s{n}\" draw:master-page-name=\"M\">"
                + $"<draw:frame svg:x=\"2cm\" svg:y=\"1cm\" svg:width=\"20cm\" svg:height=\"3cm\"><draw:text-box><text:p>Slide {n} title 第{n}页</text:p></draw:text-box></draw:frame>"
                + Picture(n) + "</draw:page>"));
            string fodp = Path.Combine(folder, "deck.fodp");
            // A flat ODP is a single XML file, so the deck can be written as text. The 25.4 x
            // 19.05 cm page layout is a 4:3 slide, and every page takes it through master page M.
            File.WriteAllText(fodp, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" "
                + "xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" "
                + "xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\" xmlns:style=\"urn:oasis:names:tc:opendocument:xmlns:style:1.0\" "
                + "xmlns:fo=\"urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0\" office:version=\"1.2\" office:mimetype=\"application/vnd.oasis.opendocument.presentation\">"
                + "<office:automatic-styles><style:page-layout style:name=\"L\"><style:page-layout-properties fo:page-width=\"25.4cm\" fo:page-height=\"19.05cm\"/></style:page-layout></office:automatic-styles>"
                + "<office:master-styles><style:master-page style:name=\"M\" style:page-layout-name=\"L\"/></office:master-styles>"
                + $"<office:body><office:presentation>{pages}</office:presentation></office:body></office:document>");
            // Turns deck.fodp into deck.pptx or deck.ppt in the same folder.
            return SofficeTo(fodp, ext);
        }

        /// <summary>A presentation rendered by soffice to PDF, to read its slides.</summary>
        private static string ToPdf(string presentation) => SofficeTo(presentation, ".pdf");

        private static string SofficeTo(string file, string ext)
        {
            string folder = Path.GetDirectoryName(file);
            // soffice writes its output beside the input and names it after the input's stem, so
            // the returned path is the input with the new extension. The UserInstallation option
            // gives each folder its own LibreOffice profile, so separate calls don't share one.
            Tool("soffice", $"-env:UserInstallation=file://{folder}/profile --headless --convert-to {ext.TrimStart('.')} --outdir \"{folder}\" \"{file}\"");
            return Path.ChangeExtension(file, ext);
        }
    }
}
