/*
 * Checks the Word jobs end to end in the same way as the PowerPoint tests. Inputs are made by
 * soffice from text or HTML, converters run through Run or Compress, and outputs are read with
 * poppler or, for Word files, with the Open XML SDK through DocText. The shared documents come
 * from FromText, so page n carries "Page n heading" and "Gamma n", and tests locate pages by those
 * strings. Trial mode caps jobs at 5 pages unless a test grants full permissions.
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
    public class WordJobsTests : JobTests
    {
        /// <summary>
        /// Both are built once on first use and then shared; each gets its own folder, so the
        /// shared name word.txt doesn't clash.
        /// </summary>
        private static readonly Lazy<string> docx = new Lazy<string>(() => FromText("word.txt", 7, ".docx"));
        private static readonly Lazy<string> doc = new Lazy<string>(() => FromText("word.txt", 7, ".doc"));


        [Theory]
        [InlineData(".docx")]
        [InlineData(".doc")]
        public void Word2PdfWritesTheSelectedPagesUpToTheTrialCap(string ext)
        {
            // The range asks for pages 2, 3 and 6, but the test expects only two pages, because
            // page 6 lies past the MaxPage 5 that JobTests sets.
            string pdf = Run(ConvertFormat.Word2Pdf, ext == ".doc" ? doc.Value : docx.Value, "2-3,6").FileConvertPath;
            string text = PdfText(pdf);
            Assert.Equal(2, PageCount(pdf));
            // Page 2's heading must be present and must come before page 3's.
            Assert.True(text.IndexOf("Page 2 heading") >= 0 && text.IndexOf("Page 2 heading") < text.IndexOf("Page 3 heading"));
            Assert.DoesNotContain("Page 6 heading", text);
        }

        [Fact]
        public void Word2PdfAddsTheTrialStampOnEveryPage()
        {
            // With no range, the 7-page document gives 5 pages under the trial cap, and one stamp
            // image is expected on each of them.
            string pdf = Run(ConvertFormat.Word2Pdf, docx.Value, null, (c, i) => c.IsNeedToAddStamp = true).FileConvertPath;
            Assert.Equal(5, PageCount(pdf));
            string images = Tool("pdfimages", $"-list \"{pdf}\"");
            Assert.Equal(5, images.Split('\n').Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\s*\d+\s+\d+\s+image\s")));
        }

        [Fact]
        public void Word2PdfAsImagesPdfKeepsNoText()
        {
            // Asks for pages rendered as pictures, so pdftotext must find no text at all.
            SystemInfos.Singleton.IsImagesPDF = true;
            string pdf = Run(ConvertFormat.Word2Pdf, docx.Value, "1-2").FileConvertPath;
            Assert.Equal(2, PageCount(pdf));
            Assert.Equal("", PdfText(pdf).Trim());
        }

        [Fact]
        public void Word2TxtWritesTheSelectedPages()
        {
            string text = File.ReadAllText(Run(ConvertFormat.Word2Txt, docx.Value, "2-3").FileConvertPath);
            Assert.True(text.IndexOf("Page 2 heading") >= 0 && text.IndexOf("Page 2 heading") < text.IndexOf("Page 3 heading"));
            Assert.DoesNotContain("Page 4 heading", text);
        }

        [Fact]
        public void Word2HtmlWritesTheText()
        {
            // &#160; entities are turned into spaces before the HTML is searched.
            string html = File.ReadAllText(Run(ConvertFormat.Word2Html, docx.Value, "3").FileConvertPath).Replace("&#160;", " ");
            Assert.Contains("Page 3 heading", html);
            Assert.DoesNotContain("Page 2 heading", html);
        }

        [Fact]
        public void Word2ImgWritesOnePicturePerPage()
        {
            // No output format is set here, so the .png names rely on the value a new SystemInfos
            // holds, which Dispose restores. The names are the source stem "word" plus a
            // zero-based index.
            var item = Run(ConvertFormat.Word2Img, doc.Value, "1-2");
            Assert.Equal(new[] { "word_0.png", "word_1.png" }, Directory.GetFiles(item.FileConvertPath).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void WordCompressResamplesLargePictures()
        {
            // A 900 x 675 noisy PNG shown at 288 x 216 px gives a large source whose picture is
            // far bigger than its displayed size.
            string source = PictureDocx();
            var item = Compress(new WordCompress(), source, out string err);
            Assert.Equal("", err);
            string output = item.FileConvertOutputPath;
            // The output must be under a tenth of the source; for example, a 5 MB source must give
            // less than 500 KB.
            Assert.True(new FileInfo(output).Length * 10 < new FileInfo(source).Length);
            // The single picture must have been turned into a JPEG, and the text after it must
            // survive.
            using (var word = WordprocessingDocument.Open(output, false))
                Assert.Equal("image/jpeg", word.MainDocumentPart.ImageParts.Single().ContentType);
            Assert.Contains("After the picture", DocText(output));
        }

        [Fact]
        public void WordCompressFailsWithItsOwnMessageWhenNothingShrinks()
        {
            // The text-only document has no pictures to shrink, so the job is expected to fail
            // with the converter's exact message.
            var item = Compress(new WordCompress(), docx.Value, out string err);
            Assert.Equal("错误信息:对不起!此文件已无法再压缩", err);
            Assert.Equal(StatusType.Error, item.Status);
            Assert.Equal("--", item.FileEstimateSize);
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void Pdf2WordWritesTextBoxesOrFlowingText(bool newDocument, bool editMode)
        {
            SystemInfos.Singleton.IsOutNewDocument = newDocument;
            // IsOutNewDocument picks .docx or .doc. Edit mode is expected to give flowing
            // paragraphs, and its absence text boxes.
            SystemInfos.Singleton.IsConvertOfEditMode = editMode;
            // Only pages 2 and 4 are asked for, so page 3 between them must be left out.
            string output = Run(ConvertFormat.Pdf2Word, TextPdf, "2,4").FileConvertPath;
            Assert.Equal(newDocument ? ".docx" : ".doc", Path.GetExtension(output));
            string text = DocText(output, out bool textBoxes);
            Assert.Equal(!editMode, textBoxes);
            Assert.True(text.IndexOf("Page 2 heading") >= 0 && text.IndexOf("Page 2 heading") < text.IndexOf("Page 4 heading"));
            Assert.DoesNotContain("Page 3 heading", text);
        }

        [Fact]
        public void Pdf2WordJoinsBatchesOfTwentyPagesInOrder()
        {
            // Full permissions lift the 5-page cap so all 21 pages of the range convert: 20 in the
            // first batch and 1 in the second.
            SoftUtility.SoftInfo.AllPermissions = true;
            string text = DocText(Run(ConvertFormat.Pdf2Word, FromText("long.txt", 22, ".pdf"), "2-22").FileConvertPath);
            // Range(2, 21) yields pages 2 to 22, and each heading must appear once in ascending
            // order across the joined batches.
            var positions = Enumerable.Range(2, 21).Select(p => text.IndexOf($"Page {p} heading")).ToList();
            Assert.DoesNotContain(-1, positions);
            Assert.Equal(positions.OrderBy(p => p), positions);
            Assert.DoesNotContain("Page 1 heading", text);
        }

        [Fact]
        public void Pdf2WordInOcrModeReadsAScannedPage()
        {
            string folder = NewFolder();
            // Renders only page 3 at 150 dpi to a PNG with the prefix "scan". pdftoppm adds the
            // page number to the file name, which is why the file is found by pattern below.
            Tool("pdftoppm", $"-r 150 -png -f 3 -l 3 \"{TextPdf}\" \"{Path.Combine(folder, "scan")}\"");
            // Wrapping the picture in a PDF gives a page with no text layer, which the next line
            // confirms.
            string scan = Run(ConvertFormat.Img2Pdf, Directory.GetFiles(folder, "*.png").Single()).FileConvertPath;
            Assert.Equal("", PdfText(scan).Trim());
            // With OCR on, the heading and body text of page 3 must be recognised from the picture
            // alone.
            SystemInfos.Singleton.IsConvertOfOcrMode = true;
            string text = DocText(Run(ConvertFormat.Pdf2Word, scan).FileConvertPath);
            Assert.Contains("Page 3 heading", text);
            Assert.Contains("Gamma 3", text);
        }

        [Fact]
        public void WordPageCountsComeFromTheLayout()
        {
            var converter = ConvertFactory.CreateConvert(ConvertFormat.Word2Pdf);
            // Both the converter's page count and FPageNum must report the 7 pages that soffice
            // laid out.
            Assert.Equal(7, converter.GetPageCount(new ItemInfomation { SourceFilePath = docx.Value }));
            Assert.Equal(7, FPageNum.GetFilePageCount(doc.Value));
        }

        /// <summary>A .docx with a large noisy PNG shown 3 inches wide, made by soffice from HTML.</summary>
        private static string PictureDocx()
        {
            string folder = NewFolder();
            string png = Convert.ToBase64String(File.ReadAllBytes(Photo(900, 675, ImageFormat.Png, ".png")));
            string html = Path.Combine(folder, "pictures.html");
            File.WriteAllText(html, $"<html><body><p>Before the picture</p><p><img src=\"data:image/png;base64,{png}\" width=\"288\" height=\"216\"></p><p>After the picture</p></body></html>");
            // The filter name is quoted because it contains spaces.
            Tool("soffice", $"-env:UserInstallation=file://{folder}/profile --headless --convert-to \"docx:MS Word 2007 XML\" --outdir {folder} {html}");
            return Path.ChangeExtension(html, ".docx");
        }

        private static string DocText(string path) => DocText(path, out _);

        /// <summary>The text of a .docx (a .doc is first turned into one by soffice), and whether it has text boxes.</summary>
        private static string DocText(string path, out bool textBoxes)
        {
            // The Open XML SDK can't open a .doc, so soffice first turns it into a .docx with the
            // same stem in a new folder.
            if (Path.GetExtension(path) == ".doc")
            {
                string folder = NewFolder();
                Tool("soffice", $"-env:UserInstallation=file://{folder}/profile --headless --convert-to docx --outdir {folder} \"{path}\"");
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + ".docx");
            }
            using (var word = WordprocessingDocument.Open(path, false))
            {
                // Paragraphs that contain other paragraphs are skipped, so text in a text box is
                // taken once from its inner paragraph and not again from the outer one's
                // InnerText; the kept paragraphs are joined with newlines.
                var body = word.MainDocumentPart.Document.Body;
                // Any txbxContent in the body counts as a text box, including one inside a
                // fallback.
                textBoxes = body.Descendants<DocumentFormat.OpenXml.Wordprocessing.TextBoxContent>().Any();
                // Innermost paragraphs, without the VML copies (mc:Fallback) of text boxes.
                return string.Join("\n", body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>()
                    .Where(p => !p.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Any() && !p.Ancestors<DocumentFormat.OpenXml.AlternateContentFallback>().Any())
                    .Select(p => p.InnerText));
            }
        }
    }
}
