using DocumentFormat.OpenXml.Packaging;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.IO;
using System.Linq;
using Xunit;
using static PDFConvert.Common.Tests.TestFiles;

namespace PDFConvert.Common.Tests
{
    public class CrossFormatJobsTests : JobTests
    {
        private static readonly Lazy<string> docx = new Lazy<string>(() => FromText("word.txt", 3, ".docx"));
        private static readonly Lazy<string> pptx = new Lazy<string>(() =>
        {
            string pdf = FromText("slides.txt", 3, ".pdf");
            string folder = Path.GetDirectoryName(pdf);
            Tool("soffice", $"-env:UserInstallation=file://{folder}/profile --headless --infilter=impress_pdf_import --convert-to pptx --outdir {folder} {pdf}");
            return Path.ChangeExtension(pdf, ".pptx");
        });
        private static readonly Lazy<string> xlsx = new Lazy<string>(() =>
        {
            string path = Path.Combine(NewFolder(), "book.xlsx");
            using (var book = new ClosedXML.Excel.XLWorkbook())
            {
                for (int n = 1; n <= 3; n++)
                    book.AddWorksheet("Sheet" + n).Cell(1, 1).Value = $"Page {n} heading";
                book.SaveAs(path);
            }
            return path;
        });

        [Theory]
        [InlineData(ConvertFormat.Other2Word, "xlsx")]
        [InlineData(ConvertFormat.Other2Word, "pptx")]
        [InlineData(ConvertFormat.Other2Excel, "docx")]
        [InlineData(ConvertFormat.Other2Excel, "pptx")]
        [InlineData(ConvertFormat.Other2PPT, "docx")]
        [InlineData(ConvertFormat.Other2PPT, "xlsx")]
        [InlineData(ConvertFormat.Other2Txt, "docx")]
        [InlineData(ConvertFormat.Other2Html, "xlsx")]
        [InlineData(ConvertFormat.Other2Img, "pptx")]
        [InlineData(ConvertFormat.Word2Excel, "docx")]
        [InlineData(ConvertFormat.Word2PPT, "docx")]
        [InlineData(ConvertFormat.Excel2Word, "xlsx")]
        [InlineData(ConvertFormat.Excel2PPT, "xlsx")]
        [InlineData(ConvertFormat.PPT2Word, "pptx")]
        [InlineData(ConvertFormat.PPT2Excel, "pptx")]
        [InlineData(ConvertFormat.ExcelPPT2Html, "pptx")]
        [InlineData(ConvertFormat.ExcelPPT2Img, "xlsx")]
        [InlineData(ConvertFormat.ExcelPPT2Txt, "pptx")]
        public void OfficeToOfficeKeepsTheSourceTextInOrder(ConvertFormat format, string kind)
        {
            string source = kind == "docx" ? docx.Value : kind == "xlsx" ? xlsx.Value : pptx.Value;
            Assert.True(ConvertFactory.CreateConvert(format).CheckFileExt("." + kind, format));
            var item = Run(format, source);
            if (Directory.Exists(item.FileConvertPath))
            {
                Assert.Equal(3, Directory.GetFiles(item.FileConvertPath).Length);
                return;
            }
            string text = TextOf(item.FileConvertPath).Replace("&#160;", " ");
            int[] at = Enumerable.Range(1, 3).Select(n => text.IndexOf($"Page {n} heading")).ToArray();
            Assert.True(at[0] >= 0 && at[0] < at[1] && at[1] < at[2], text);
        }

        private static string TextOf(string path)
        {
            switch (Path.GetExtension(path))
            {
                case ".docx":
                    using (var doc = WordprocessingDocument.Open(path, false))
                        return doc.MainDocumentPart.Document.Body.InnerText;
                case ".xlsx":
                    using (var book = SpreadsheetDocument.Open(path, false))
                        return book.WorkbookPart.SharedStringTablePart.SharedStringTable.InnerText;
                case ".pptx":
                    using (var deck = PresentationDocument.Open(path, false))
                    {
                        var part = deck.PresentationPart;
                        return string.Concat(part.Presentation.SlideIdList.Elements<DocumentFormat.OpenXml.Presentation.SlideId>()
                            .Select(id => ((SlidePart)part.GetPartById(id.RelationshipId)).Slide.InnerText));
                    }
                default:
                    return File.ReadAllText(path);
            }
        }
    }
}
