/*
 * Shared test support. JobTests puts every test in trial mode with a 5-page cap and resets the
 * settings singleton afterwards. TestFiles writes inputs into fresh folders under one temporary
 * root: text rendered by soffice, noisy photos, and a PDF with a signature field. Run and Compress
 * build an ItemInfomation, let the caller adjust it, read the page count and then call Convert.
 * PageCount, PdfText and Tool read results by starting poppler and soffice by name as external
 * processes.
 */
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using ValdeLia.Utility.SoftUtility;

namespace PDFConvert.Common.Tests
{
    /// <summary>Jobs run in trial mode, and each test gets the default settings back afterwards.</summary>
    public abstract class JobTests : IDisposable
    {
        protected JobTests()
        {
            SoftUtility.SoftInfo.AllPermissions = false;
            // xUnit creates a new test class instance for each test, so this cap and trial mode
            // apply at the start of every test.
            SystemInfos.Singleton.MaxPage = 5;
        }

        public void Dispose()
        {
            // A new SystemInfos carries the default values. Every writable public property is
            // copied from it onto the singleton, which undoes settings a test changed, such as
            // ImagesOutputFormat, IsImagesPDF or ActionForNonmemberAchieve.
            var fresh = new SystemInfos();
            foreach (var property in typeof(SystemInfos).GetProperties().Where(p => p.CanWrite))
                property.SetValue(SystemInfos.Singleton, property.GetValue(fresh));
            // Permissions live outside SystemInfos, so they are reset separately.
            SoftUtility.SoftInfo.AllPermissions = false;
        }
    }

    /// <summary>Makes the input files the tests convert, runs jobs as the window does, and reads outputs with poppler.</summary>
    internal static class TestFiles
    {
        /// <summary>
        /// One root per process, named with a new GUID, so separate runs don't share files.
        /// </summary>
        public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pdfconvert-tests-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Lazy, so the 7-page PDF is made by soffice once and shared.
        /// </summary>
        private static readonly Lazy<string> textPdf = new Lazy<string>(() => FromText("doc.txt", 7, ".pdf"));

        /// <summary>A 7-page PDF; page n reads "Page n heading 第n页" and "Alpha   Beta   Gamma n".</summary>
        public static string TextPdf => textPdf.Value;

        /// <summary>
        /// Each caller gets an empty folder, so outputs with fixed names such as long.pdf or
        /// small.pptx never overwrite each other.
        /// </summary>
        public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Folder, Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>A text file of the given pages converted by soffice to target (".pdf", ".docx", ...).</summary>
        public static string FromText(string name, int pages, string target, string folder = null)
        {
            folder = folder ?? NewFolder();
            string text = Path.Combine(folder, name);
            // Pages are separated by form feeds; TextPdf's summary and the page-count assertions
            // expect one page per block. With pages = 2, "Alpha   Beta   Gamma 1\n" is followed by
            // "\f" and then "Page 2 heading".
            File.WriteAllText(text, string.Join("\f", Enumerable.Range(1, pages).Select(p => $"Page {p} heading 第{p}页\nAlpha   Beta   Gamma {p}\n")));
            Tool("soffice", $"-env:UserInstallation=file://{folder}/profile --headless --convert-to {target.TrimStart('.')} --outdir {folder} {text}");
            // soffice writes the result beside the text file under the same stem, so this is the
            // path it produced.
            return Path.ChangeExtension(text, target);
        }

        /// <summary>A noisy picture, which compresses badly, saved in the given format.</summary>
        public static string Photo(int width, int height, ImageFormat format, string ext, int seed = 1)
        {
            // A fixed seed makes the same picture every time for the same seed.
            var random = new Random(seed);
            string path = Path.Combine(NewFolder(), $"photo{seed}{ext}");
            using (var bmp = new Bitmap(width, height))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bmp.SetPixel(x, y, Color.FromArgb((x * 255 / width + random.Next(60)) % 256, y * 255 / height, random.Next(256)));
                bmp.Save(path, format);
            }
            return path;
        }

        /// <summary>A one-page PDF with an (unsigned) signature field.</summary>
        public static string SignedPdf()
        {
            string path = Path.Combine(NewFolder(), "signed.pdf");
            using (var doc = new PdfDocument())
            {
                var page = doc.AddPage();
                // One dictionary serves as both the field (/FT /Sig, named by /T) and its widget
                // annotation; it has no /V value, so the field stays unsigned.
                var widget = new PdfDictionary(doc);
                widget.Elements["/Type"] = new PdfName("/Annot");
                widget.Elements["/Subtype"] = new PdfName("/Widget");
                widget.Elements["/FT"] = new PdfName("/Sig");
                widget.Elements["/T"] = new PdfString("Signature1");
                // The rectangle runs in PDF points from (50, 50) to (200, 100).
                widget.Elements["/Rect"] = new PdfArray(doc, new PdfReal(50), new PdfReal(50), new PdfReal(200), new PdfReal(100));
                widget.Elements["/P"] = page.Reference;
                // The dictionary is registered as an indirect object first, and only then is its
                // Reference put into /Annots and /Fields.
                doc.Internals.AddObject(widget);
                page.Elements["/Annots"] = new PdfArray(doc, widget.Reference);
                var form = new PdfDictionary(doc);
                form.Elements["/Fields"] = new PdfArray(doc, widget.Reference);
                doc.Internals.AddObject(form);
                // The AcroForm in the catalog lists the field as a form field, not only as a page
                // annotation.
                doc.Internals.Catalog.Elements["/AcroForm"] = form.Reference;
                doc.Save(path);
            }
            return path;
        }

        public static ItemInfomation Item(AbstractConvert converter, string source, string outputFolder = null, string pages = null)
        {
            var item = new ItemInfomation
            {
                SourceFilePath = source,
                FileConvertPath = outputFolder ?? NewFolder(),
                Converter = converter,
            };
            // A range is set only when one is given, so null keeps whatever PageRangeSave a new
            // item holds.
            if (pages != null)
                item.PageRangeSave = pages;
            return item;
        }

        /// <summary>Runs a job as the window does and asserts that it succeeded; returns the item.</summary>
        public static ItemInfomation Run(ConvertFormat format, string source, string pages = null, Action<AbstractConvert, ItemInfomation> setUp = null)
        {
            // Set before the converter is created and run, the same order the window uses.
            SystemInfos.Singleton.CurrentConverter = format;
            var converter = ConvertFactory.CreateConvert(format);
            var item = Item(converter, source, null, pages);
            // The callback runs before the page count, so settings it makes, such as FileIndex or
            // the stamp flag, are in place for the whole job.
            setUp?.Invoke(converter, item);
            item.TotalPages = converter.GetPageCount(item);
            string err = "";
            // A failed job fails the test, with the converter's error text as the message.
            Xunit.Assert.True(converter.Convert(item, ref err), err);
            return item;
        }

        /// <summary>Runs a compress job as the window does, writing "small" and the source's extension; returns the item.</summary>
        public static ItemInfomation Compress(AbstractConvert converter, string source, out string err, Action<ItemInfomation> setUp = null)
        {
            var item = Item(converter, source);
            // For example, a source deck.pptx gives small.pptx in the item's folder.
            item.FileConvertOutputPath = Path.Combine(item.FileConvertPath, "small" + Path.GetExtension(source));
            setUp?.Invoke(item);
            item.TotalPages = converter.GetPageCount(item);
            err = "";
            // The result is not asserted, so tests can check failed or stopped jobs through Status
            // and err.
            converter.Convert(item, ref err);
            return item;
        }

        public static int PageCount(string pdf)
        {
            string info = Tool("pdfinfo", $"\"{pdf}\"");
            // pdfinfo prints a line such as "Pages:          7"; Substring(6) drops the "Pages:"
            // label and Trim leaves 7.
            return int.Parse(info.Split('\n').First(l => l.StartsWith("Pages:")).Substring(6).Trim());
        }

        public static string PdfText(string pdf, string password = null)
        {
            // -layout keeps the page's column spacing, "-" sends the text to standard output, and
            // -upw opens a PDF with its user password.
            return Tool("pdftotext", (password == null ? "" : $"-upw {password} ") + $"-layout \"{pdf}\" -");
        }

        public static string Tool(string file, string args)
        {
            // UTF-8 decoding keeps the non-ASCII headings intact.
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
            using (var process = Process.Start(info))
            {
                // Standard error is drained in the background while standard output is read, so a
                // tool that fills one pipe can't block waiting on the other.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A nonzero exit becomes an exception carrying the command and its error output.
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"{file} {args}: {error.Result}");
                return output;
            }
        }
    }
}
