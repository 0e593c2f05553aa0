using ClosedXML.Excel;
using PDFConvert.Common.BllConvert;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ValdeLia.Utility.SoftUtility;
using Xunit;
using static PDFConvert.Common.Tests.TestFiles;

namespace PDFConvert.Common.Tests
{
    public class ExcelJobsTests : JobTests
    {
        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void Excel2PdfPrintsEachSelectedSheetOnOnePage(string ext)
        {
            string pdf = Run(ConvertFormat.Excel2Pdf, Book(4, ext), "1,3-4").FileConvertPath;
            Assert.Equal(3, PageCount(pdf));
            string text = PdfText(pdf);
            Assert.True(text.IndexOf("Sheet 1 text") < text.IndexOf("Sheet 3 text") && text.IndexOf("Sheet 3 text") < text.IndexOf("Sheet 4 text"));
            Assert.DoesNotContain("Sheet 2 text", text);
        }

        [Fact]
        public void Excel2PdfPaginatesWhenAskedAndStopsAtThreePagesInTrial()
        {
            string tall = Book(1, ".xlsx", 250);
            Assert.Equal(1, PageCount(Run(ConvertFormat.Excel2Pdf, tall).FileConvertPath));
            SystemInfos.Singleton.IsAutomaticallyPaginate = true;
            string trial = Run(ConvertFormat.Excel2Pdf, tall).FileConvertPath;
            Assert.Equal(3, PageCount(trial));
            Assert.DoesNotContain("Row 250", PdfText(trial));
            SoftUtility.SoftInfo.AllPermissions = true;
            string full = Run(ConvertFormat.Excel2Pdf, tall).FileConvertPath;
            Assert.True(PageCount(full) > 3);
            Assert.Contains("Row 250", PdfText(full));
        }

        [Fact]
        public void Excel2TxtWritesTheSelectedSheets()
        {
            string text = File.ReadAllText(Run(ConvertFormat.Excel2Txt, Book(3, ".xlsx"), "2-3").FileConvertPath);
            Assert.True(text.IndexOf("Sheet 2 text") >= 0 && text.IndexOf("Sheet 2 text") < text.IndexOf("Sheet 3 text"));
            Assert.DoesNotContain("Sheet 1 text", text);
        }

        [Fact]
        public void Excel2HtmlWritesOneFileWithTheSheets()
        {
            string html = File.ReadAllText(Run(ConvertFormat.Excel2Html, Book(2, ".xls")).FileConvertPath).Replace("&#160;", " ");
            Assert.Contains("Sheet 1 text", html);
            Assert.Contains("Sheet 2 text", html);
        }

        [Fact]
        public void Excel2ImgWritesOnePicturePerSheet()
        {
            SystemInfos.Singleton.ImagesOutputFormat = "PNG";
            var item = Run(ConvertFormat.Excel2Img, Book(3, ".xlsx"), "1,3");
            Assert.Equal(new[] { "book_0.png", "book_1.png" }, Directory.GetFiles(item.FileConvertPath).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void ExcelCompressRecompressesPicturesIntoASmallerFile(string ext)
        {
            string source = PictureBook(ext);
            var item = Compress(new Converters.ExcelCompress(), source, out string err);
            string target = item.FileConvertOutputPath;
            Assert.Equal("", err);
            Assert.True(new FileInfo(target).Length < new FileInfo(source).Length);
            Assert.EndsWith("KB", item.FileEstimateSize);
            using (var book = Open(target))
                Assert.Equal(2, book.Worksheet(1).Pictures.Count);
        }

        [Fact]
        public void ExcelCompressFailsWithItsOwnMessageWhenNothingShrinks()
        {
            var item = Compress(new Converters.ExcelCompress(), Book(2, ".xlsx"), out string err);
            Assert.Equal("错误信息:对不起!此文件已无法再压缩", err);
            Assert.Equal(StatusType.Error, item.Status);
            Assert.Equal("--", item.FileEstimateSize);
        }

        [Fact]
        public void ExcelCompressOfSeveralFilesGoesOnPastOneThatCannotShrink()
        {
            var converter = new Converters.ExcelCompress();
            var items = new[] { Book(2, ".xlsx"), PictureBook(".xlsx") }.Select(f => Item(converter, f)).ToArray();
            foreach (var item in items)
            {
                item.FileConvertOutputPath = Path.Combine(item.FileConvertPath, "small.xlsx");
                item.TotalPages = converter.GetPageCount(item);
            }
            string err = "";
            converter.Convert(items, ref err);
            Assert.Equal(new[] { StatusType.Error, StatusType.Start }, items.Select(i => i.Status).ToArray());
            Assert.True(new FileInfo(items[1].FileConvertOutputPath).Length < new FileInfo(items[1].SourceFilePath).Length);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        [InlineData(true, false)]
        public void Pdf2ExcelGivesEachSelectedPageItsSheet(bool editMode, bool newDocument)
        {
            SystemInfos.Singleton.IsConvertOfEditMode = editMode;
            SystemInfos.Singleton.IsOutNewDocument = newDocument;
            string output = Run(ConvertFormat.Pdf2Excel, TextPdf, "2-3,5").FileConvertPath;
            Assert.EndsWith(newDocument ? ".xlsx" : ".xls", output);
            var sheets = Sheets(output);
            Assert.Equal(new[] { 2, 3, 5 }.Select(p => $"Page {p} heading 第 {p} 页 Alpha Beta Gamma {p}"), sheets.Values);
            if (editMode)
                Assert.Equal(new[] { "2", "3", "5" }, sheets.Keys);
        }

        [Fact]
        public void Pdf2ExcelOfMoreThan50PagesMergesItsBatches()
        {
            SoftUtility.SoftInfo.AllPermissions = true;
            SystemInfos.Singleton.IsConvertOfEditMode = true;
            SystemInfos.Singleton.IsOutNewDocument = false;
            var sheets = Sheets(Run(ConvertFormat.Pdf2Excel, FromText("long.txt", 55, ".pdf")).FileConvertPath);
            Assert.Equal(Enumerable.Range(1, 55).Select(p => p.ToString()), sheets.Keys);
            Assert.All(sheets, s => Assert.StartsWith($"Page {s.Key} heading", s.Value));
        }

        [Fact]
        public void Pdf2ExcelOfPagesPastTheTrialGivesOneBlankSheet()
        {
            SystemInfos.Singleton.IsConvertOfEditMode = true;
            var sheets = Sheets(Run(ConvertFormat.Pdf2Excel, TextPdf, "6-7").FileConvertPath);
            Assert.Equal("1", sheets.Single().Key);
            Assert.Equal("", sheets["1"]);
        }

        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void PageCountOfAWorkbookIsItsSheetCount(string ext)
        {
            string book = Book(3, ext);
            Assert.Equal(3, ConvertFactory.CreateConvert(ConvertFormat.Excel2Pdf).GetPageCount(new ItemInfomation { SourceFilePath = book }));
            Assert.Equal(3, FPageNum.GetFilePageCount(book));
            string broken = Path.Combine(NewFolder(), "broken" + ext);
            File.WriteAllText(broken, "not a workbook");
            Assert.Equal(-1, FPageNum.GetFilePageCount(broken));
        }

        /// <summary>A workbook of the given sheets; sheet n reads "Sheet n text" in A1 and "Row r" below it.</summary>
        private static string Book(int sheets, string ext, int rows = 3)
        {
            string path = Path.Combine(NewFolder(), "book.xlsx");
            using (var book = new XLWorkbook())
            {
                for (int s = 1; s <= sheets; s++)
                {
                    var sheet = book.Worksheets.Add("S" + s);
                    sheet.Cell(1, 1).Value = $"Sheet {s} text";
                    for (int r = 2; r <= rows; r++)
                        sheet.Cell(r, 1).Value = $"Row {r}";
                }
                book.SaveAs(path);
            }
            return ext == ".xls" ? Soffice(path, "xls") : path;
        }

        /// <summary>A workbook with two large noisy pictures.</summary>
        private static string PictureBook(string ext)
        {
            string path = Path.Combine(NewFolder(), "pictures.xlsx");
            using (var book = new XLWorkbook())
            {
                var sheet = book.Worksheets.Add("Pictures");
                sheet.Cell(1, 1).Value = "Pictures";
                for (int i = 1; i <= 2; i++)
                    sheet.AddPicture(Photo(700, 500, ImageFormat.Png, ".png", i)).MoveTo(sheet.Cell(2 + 30 * (i - 1), 1));
                book.SaveAs(path);
            }
            return ext == ".xls" ? Soffice(path, "xls") : path;
        }

        private static string Soffice(string file, string target)
        {
            string folder = NewFolder();
            Tool("soffice", $"-env:UserInstallation=file://{folder}/profile --headless --convert-to {target} --outdir {folder} \"{file}\"");
            return Path.Combine(folder, Path.ChangeExtension(Path.GetFileName(file), target));
        }

        /// <summary>Opens an .xlsx, or an .xls after soffice turns it into .xlsx.</summary>
        private static XLWorkbook Open(string path) => new XLWorkbook(path.EndsWith(".xls") ? Soffice(path, "xlsx") : path);

        /// <summary>Each sheet's name and its cells' text, row by row, joined by spaces.</summary>
        private static Dictionary<string, string> Sheets(string path)
        {
            using (var book = Open(path))
                return book.Worksheets.ToDictionary(s => s.Name, s => string.Join(" ", s.CellsUsed().Select(c => c.GetString().Trim())));
        }
    }
}
