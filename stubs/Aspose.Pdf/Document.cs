// Stand-in for Aspose.Pdf.Document (Aspose.PDF for .NET) and its save options.
// Backed by PDFsharp 6 (open, pages, import of pages between documents, encryption AES-128 and decryption);
// poppler-utils (pdftotext, pdftohtml, pdffonts) for text, HTML and fonts; ghostscript for OptimizeResources;
// soffice for DOCX/DOC (writer_pdf_import; flowing text through its HTML import of pdftohtml output) and PPTX
// (impress_pdf_import); ClosedXML for Excel output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Optimization;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Stubs;
using Stubs.AsposePdf;

namespace Aspose.Pdf
{
    /// <summary>
    /// Imitates Aspose.Pdf's Document and its save options by keeping the document as unencrypted
    /// PDF bytes plus an open PDFsharp document. The bytes are saved when dirty, and PDFsharp
    /// reopens them when the document is next read or changed. For text, HTML, Word, PowerPoint,
    /// Excel and optimisation, it hands a temporary copy of the PDF to command-line tools. Only
    /// three save formats exist here, while Aspose's SaveFormat has many more, among them Pdf and
    /// Doc.
    /// </summary>
    public enum SaveFormat
    {
        Html,
        DocX,
        Pptx,
    }

    public enum CryptoAlgorithm
    {
        AESx128,
    }

    public enum PageCoordinateType
    {
        CropBox,
    }

    public abstract class SaveOptions
    {
    }

    public class PdfSaveOptions : SaveOptions
    {
        public string DefaultFontName { get; set; }
    }

    public class DocSaveOptions : SaveOptions
    {
        public enum RecognitionMode
        {
            Textbox,
            Flow,
        }

        public enum DocFormat
        {
            Doc,
            DocX,
        }

        public RecognitionMode Mode { get; set; } = RecognitionMode.Textbox;
        public DocFormat Format { get; set; } = DocFormat.Doc;
    }

    public class ExcelSaveOptions : SaveOptions
    {
        public bool UniformWorksheets { get; set; }
        /// <summary>True puts the rows of all pages on one worksheet; false gives one worksheet per page.</summary>
        public bool MinimizeTheNumberOfWorksheets { get; set; }
    }

    public class PptxSaveOptions : SaveOptions
    {
        public bool TryMergeAdjacentSameBackgroundImages { get; set; }
        public bool ExtractOcrSublayerOnly { get; set; }
        public bool CloseResponse { get; set; }
    }

    /// <summary>
    /// A PDF document. Its state is kept as unencrypted PDF bytes plus, while it is being changed, an open
    /// PDFsharp document (PDFsharp saves a document only once, so every save reopens it from the bytes).
    /// </summary>
    public sealed class Document : IDisposable
    {
        byte[] data;
        PdfDocument work;
        bool dirty;
        PdfDocument importSource;
        string snapshotFile;
        readonly Stream openedStream;
        bool encrypt;
        string userPassword, ownerPassword;
        DocumentPrivilege privilege;

        internal readonly List<Page> PageList = new List<Page>();

        public Document()
        {
            work = new PdfDocument();
            dirty = true;
            Pages = new PageCollection(this);
        }

        public Document(string filename) : this(filename, null)
        {
        }

        public Document(string filename, string password)
        {
            Pages = new PageCollection(this);
            Load(File.ReadAllBytes(filename), password);
        }

        public Document(Stream input) : this(input, null)
        {
        }

        public Document(Stream input, string password)
        {
            openedStream = input;
            Pages = new PageCollection(this);
            Load(ExternalTools.ReadAll(input), password);
        }

        void Load(byte[] bytes, string password)
        {
            bool hasPassword = !string.IsNullOrEmpty(password);
            bool encrypted = Contains(bytes, Encoding.ASCII.GetBytes("/Encrypt"));
            PdfDocument doc;
            try
            {
                doc = hasPassword ? PdfReader.Open(new MemoryStream(bytes), password, PdfDocumentOpenMode.Modify) : PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
                if (encrypted && hasPassword)
                {
                    // Opening for changes needs the owner password: keep it, and keep the user password
                    // empty when the file opens without one.
                    encrypt = true;
                    ownerPassword = password;
                    userPassword = CanOpenWithoutPassword(bytes) ? "" : password;
                }
            }
            catch (PdfReaderException ex) when (ex.Message.Contains("owner password"))
            {
                // Only the user password (or none) is known: copy the pages into a new document.
                doc = CopyPages(bytes, password);
                if (hasPassword)
                {
                    encrypt = true;
                    userPassword = ownerPassword = password;
                }
            }
            catch (PdfReaderException ex) when (ex.Message.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // A wrong or missing password ends in an InvalidOperationException here, whereas
                // Aspose throws its own InvalidPasswordException in that case.
                throw new InvalidOperationException((hasPassword ? "Invalid password: " : "The document is password protected: ") + ex.Message, ex);
            }
            catch (Exception ex)
            {
                // A damaged PDF is rebuilt by ghostscript, as a repairing reader would; anything else fails.
                bytes = Repair(bytes) ?? throw new InvalidDataException("The file cannot be read as a PDF document: " + ex.Message, ex);
                doc = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
                encrypted = false;
            }
            if (encrypted)
            {
                doc.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
                work = doc;
                dirty = true;
            }
            else
            {
                data = bytes;
                work = doc;
            }
            for (int i = 0; i < doc.PageCount; i++)
                PageList.Add(new Page(this));
        }

        /// <summary>The PDF rewritten by ghostscript, or null when it is no PDF or ghostscript fails.</summary>
        static byte[] Repair(byte[] bytes)
        {
            if (!Contains(bytes.Take(1024).ToArray(), Encoding.ASCII.GetBytes("%PDF")))
                return null;
            string dir = ExternalTools.NewTempDir();
            try
            {
                string input = Path.Combine(dir, "in.pdf"), output = Path.Combine(dir, "out.pdf");
                File.WriteAllBytes(input, bytes);
                ExternalTools.Run("gs", "-q", "-dNOPAUSE", "-dBATCH", "-dSAFER", "-sDEVICE=pdfwrite", "-sOutputFile=" + output, input);
                return File.Exists(output) && new FileInfo(output).Length > 0 ? File.ReadAllBytes(output) : null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        static bool Contains(byte[] bytes, byte[] token)
        {
            for (int i = 0; i + token.Length <= bytes.Length; i++)
            {
                int j = 0;
                while (j < token.Length && bytes[i + j] == token[j])
                    j++;
                if (j == token.Length)
                    return true;
            }
            return false;
        }

        static bool CanOpenWithoutPassword(byte[] bytes)
        {
            try
            {
                PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Import);
                return true;
            }
            catch
            {
                return false;
            }
        }

        static PdfDocument CopyPages(byte[] bytes, string password)
        {
            var source = string.IsNullOrEmpty(password) ? PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Import) : PdfReader.Open(new MemoryStream(bytes), password, PdfDocumentOpenMode.Import);
            var target = new PdfDocument();
            foreach (PdfPage page in source.Pages)
                target.AddPage(page);
            var ms = new MemoryStream();
            target.Save(ms, false);
            return PdfReader.Open(new MemoryStream(ms.ToArray()), PdfDocumentOpenMode.Modify);
        }

        // ---- state --------------------------------------------------------------------------------------

        /// <summary>The PDFsharp document to read or change; reopened from the bytes after each save.</summary>
        internal PdfDocument Work
        {
            get
            {
                if (work == null)
                    work = data == null ? new PdfDocument() : PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.Modify);
                return work;
            }
        }

        /// <summary>Called after every change made through Work.</summary>
        internal void Changed()
        {
            _ = Work;
            dirty = true;
            importSource = null;
            DeleteSnapshot();
        }

        /// <summary>The current document as unencrypted PDF bytes.</summary>
        internal byte[] Data
        {
            get
            {
                foreach (var page in PageList)
                    page.LayOutParagraphs();
                if (dirty)
                {
                    var ms = new MemoryStream();
                    Work.Save(ms, false);
                    data = ms.ToArray();
                    work = null;
                    dirty = false;
                }
                return data;
            }
        }

        /// <summary>The current document opened for importing its pages into other documents.</summary>
        internal PdfDocument ImportSource
        {
            get
            {
                if (importSource == null)
                {
                    byte[] bytes = Data;
                    importSource = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Import);
                }
                return importSource;
            }
        }

        /// <summary>A temporary file holding the current document, for the command-line tools.</summary>
        internal string SnapshotFile
        {
            get
            {
                byte[] bytes = Data;
                if (snapshotFile == null || !File.Exists(snapshotFile))
                {
                    snapshotFile = Path.Combine(Path.GetTempPath(), "aspose-pdf-" + Guid.NewGuid().ToString("N") + ".pdf");
                    File.WriteAllBytes(snapshotFile, bytes);
                }
                return snapshotFile;
            }
        }

        void DeleteSnapshot()
        {
            if (snapshotFile != null)
            {
                try { File.Delete(snapshotFile); } catch { }
                snapshotFile = null;
            }
        }

        /// <summary>Replaces the whole content with another PDF (same pages, e.g. after optimisation).</summary>
        internal void ReplaceData(byte[] bytes)
        {
            var doc = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
            if (doc.PageCount != PageList.Count)
                throw new InvalidOperationException("The rewritten document has a different page count.");
            data = bytes;
            work = doc;
            dirty = false;
            importSource = null;
            DeleteSnapshot();
        }

        // ---- API ----------------------------------------------------------------------------------------

        public PageCollection Pages { get; }

        public Forms.Form Form => new Forms.Form(this);

        public DocumentFontUtilities FontUtilities => new DocumentFontUtilities(this);

        public sealed class DocumentFontUtilities
        {
            readonly Document document;
            internal DocumentFontUtilities(Document document) { this.document = document; }

            public Text.Font[] GetAllFonts()
            {
                if (document.PageList.Count == 0)
                    return new Text.Font[0];
                return Poppler.FontNames(document.SnapshotFile).Select(n => new Text.Font(n)).ToArray();
            }
        }

        /// <summary>Saves over the stream the document was opened from.</summary>
        public void Save()
        {
            openedStream.Position = 0;
            openedStream.SetLength(0);
            Save(openedStream);
        }

        public void Save(string outputFileName)
        {
            byte[] bytes = OutputBytes();
            File.WriteAllBytes(outputFileName, bytes);
        }

        public void Save(Stream outputStream)
        {
            byte[] bytes = OutputBytes();
            outputStream.Write(bytes, 0, bytes.Length);
            outputStream.Flush();
        }

        public void Save(string outputFileName, SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.Html:
                    SaveHtml(outputFileName);
                    break;
                case SaveFormat.DocX:
                    SaveWithSoffice(outputFileName, "docx:MS Word 2007 XML", "writer_pdf_import");
                    break;
                case SaveFormat.Pptx:
                    SaveWithSoffice(outputFileName, "pptx:Impress MS PowerPoint 2007 XML", "impress_pdf_import");
                    break;
            }
        }

        public void Save(string outputFileName, SaveOptions options)
        {
            switch (options)
            {
                case DocSaveOptions doc:
                    string wordTarget = doc.Format == DocSaveOptions.DocFormat.DocX ? "docx:MS Word 2007 XML" : "doc:MS Word 97";
                    if (doc.Mode == DocSaveOptions.RecognitionMode.Flow)
                        SaveFlowWithSoffice(outputFileName, wordTarget);
                    else
                        SaveWithSoffice(outputFileName, wordTarget, "writer_pdf_import");
                    break;
                case ExcelSaveOptions excel:
                    ExcelWriter.Write(this, excel, outputFileName);
                    break;
                // Options other than the Word and Excel ones land here and write plain PDF bytes.
                // With PptxSaveOptions this stub therefore writes a PDF rather than the PPTX
                // Aspose writes, and DefaultFontName and the PPTX flags have no effect.
                default:
                    Save(outputFileName);
                    break;
            }
        }

        public void Save(Stream outputStream, SaveOptions options)
        {
            string dir = ExternalTools.NewTempDir();
            try
            {
                string file = Path.Combine(dir, "output");
                Save(file, options);
                byte[] bytes = File.ReadAllBytes(file);
                outputStream.Write(bytes, 0, bytes.Length);
                outputStream.Flush();
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>The bytes written by Save: the document, encrypted when Encrypt was called or it was opened encrypted.</summary>
        byte[] OutputBytes()
        {
            byte[] bytes = Data;
            if (!encrypt)
                return bytes;
            var doc = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
            doc.SecuritySettings.UserPassword = userPassword ?? "";
            doc.SecuritySettings.OwnerPassword = ownerPassword ?? "";
            doc.SecurityHandler.SetEncryptionToV4UsingAES();
            // Any privilege object counts as ForbidAll, the only one this stub offers, whereas
            // Aspose's DocumentPrivilege can carry separate permissions such as AllowPrint.
            if (privilege != null)
            {
                // DocumentPrivilege.ForbidAll: nothing is permitted without the owner password.
                var s = doc.SecuritySettings;
                s.PermitPrint = s.PermitFullQualityPrint = s.PermitModifyDocument = s.PermitExtractContent = false;
                s.PermitAnnotations = s.PermitFormsFill = s.PermitAssembleDocument = false;
            }
            var ms = new MemoryStream();
            doc.Save(ms, false);
            return ms.ToArray();
        }

        void SaveWithSoffice(string outputFileName, string target, string infilter)
        {
            File.WriteAllBytes(outputFileName, ExternalTools.Soffice(Data, "document.pdf", target, infilter));
        }

        /// <summary>
        /// Flowing text: pdftohtml writes the text lines in reading order and the pictures in place (simple HTML),
        /// soffice's Writer HTML import makes paragraphs of it. Pictures go in as data URIs so they are embedded;
        /// pages are split by page breaks instead of rules; page anchors, the title (a temp path) and the grey page background are dropped.
        /// </summary>
        void SaveFlowWithSoffice(string outputFileName, string target)
        {
            string dir = ExternalTools.NewTempDir();
            try
            {
                string html = Path.Combine(dir, "document.html");
                ExternalTools.Run("pdftohtml", "-noframes", "-q", "-enc", "UTF-8", SnapshotFile, html);
                string text = File.ReadAllText(html, Encoding.UTF8).Replace(" bgcolor=\"#A0A0A0\"", "");
                text = Regex.Replace(text, @"<img src=""([^""]+)""", m =>
                {
                    string file = Path.Combine(dir, m.Groups[1].Value);
                    string type = Path.GetExtension(file).TrimStart('.').ToLowerInvariant().Replace("jpg", "jpeg");
                    return File.Exists(file) ? "<img src=\"data:image/" + type + ";base64," + Convert.ToBase64String(File.ReadAllBytes(file)) + "\"" : m.Value;
                });
                text = Regex.Replace(text, @"<hr/>\s*(?=<a name=)", "<p style=\"page-break-before: always\"></p>").Replace("<hr/>", "");
                text = Regex.Replace(Regex.Replace(text, @"<a name=\d+></a>", ""), @"<title>[^<]*</title>", "<title></title>");
                // pdftohtml writes every space as &#160;: the last of a run becomes a plain space, so lines can wrap.
                text = Regex.Replace(text, "&#160;(?!&#160;)", " ");
                File.WriteAllText(html, text, Encoding.UTF8);
                File.Copy(ExternalTools.Soffice(html, target, dir, "HTML (StarWriter)"), outputFileName, true);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>HTML by pdftohtml: one page-flowing HTML file, its pictures written beside it.</summary>
        void SaveHtml(string outputFileName)
        {
            string target = Poppler.NativePath(outputFileName);
            string folder = Path.GetDirectoryName(Path.GetFullPath(target));
            string name = Path.GetFileNameWithoutExtension(target);
            string dir = ExternalTools.NewTempDir();
            try
            {
                string html = Path.Combine(dir, name + ".html");
                ExternalTools.Run("pdftohtml", "-s", "-noframes", "-q", "-enc", "UTF-8", SnapshotFile, html);
                if (!File.Exists(html))
                    throw new InvalidOperationException("pdftohtml wrote no HTML file.");
                Directory.CreateDirectory(folder);
                foreach (string file in Directory.GetFiles(dir))
                    File.Copy(file, file == html ? target : Path.Combine(folder, Path.GetFileName(file)), true);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>
        /// cryptoAlgorithm and usePdf20 are ignored, and OutputBytes always encrypts with AES-128
        /// through PDFsharp's V4 handler, whereas Aspose chooses the algorithm and PDF 2.0
        /// encryption from them.
        /// </summary>
        public void Encrypt(string userPassword, string ownerPassword, DocumentPrivilege privileges, CryptoAlgorithm cryptoAlgorithm, bool usePdf20)
        {
            encrypt = true;
            this.userPassword = userPassword ?? "";
            this.ownerPassword = string.IsNullOrEmpty(ownerPassword) ? this.userPassword : ownerPassword;
            privilege = privileges;
        }

        /// <summary>Removes the encryption, so the document is saved without a password.</summary>
        public void Decrypt()
        {
            encrypt = false;
            userPassword = ownerPassword = null;
            privilege = null;
        }

        /// <summary>Rewrites the document with ghostscript, compressing and downsampling images as asked.</summary>
        public void OptimizeResources(OptimizationOptions options)
        {
            string dir = ExternalTools.NewTempDir();
            try
            {
                string input = Path.Combine(dir, "in.pdf"), output = Path.Combine(dir, "out.pdf");
                File.WriteAllBytes(input, Data);
                var args = new List<string> { "-q", "-dNOPAUSE", "-dBATCH", "-dSAFER", "-sDEVICE=pdfwrite", "-dCompatibilityLevel=1.5" };
                if (options.LinkDuplcateStreams)
                    args.Add("-dDetectDuplicateImages=true");
                var image = options.ImageCompressionOptions;
                if (image.ResizeImages && image.MaxResolution > 0)
                {
                    foreach (string kind in new[] { "Color", "Gray", "Mono" })
                    {
                        args.Add($"-dDownsample{kind}Images=true");
                        args.Add($"-d{kind}ImageResolution={image.MaxResolution}");
                        args.Add($"-d{kind}ImageDownsampleThreshold=1.0");
                    }
                }
                else
                {
                    args.Add("-dDownsampleColorImages=false");
                    args.Add("-dDownsampleGrayImages=false");
                    args.Add("-dDownsampleMonoImages=false");
                }
                args.Add("-sOutputFile=" + output);
                if (image.CompressImages)
                {
                    // JPEG quality (1-100) as the Adobe QFactor of the distiller parameters.
                    int q = Math.Max(1, Math.Min(100, image.ImageQuality));
                    double qFactor = (q < 50 ? 5000.0 / q : 200 - 2.0 * q) / 100.0;
                    string dict = $"<< /QFactor {qFactor.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)} /Blend 1 /HSamples [2 1 1 2] /VSamples [2 1 1 2] >>";
                    args.AddRange(new[] { "-dAutoFilterColorImages=false", "-dAutoFilterGrayImages=false", "-dColorImageFilter=/DCTEncode", "-dGrayImageFilter=/DCTEncode", "-dPassThroughJPEGImages=false",
                        "-c", $"<< /ColorImageDict {dict} /GrayImageDict {dict} >> setdistillerparams", "-f" });
                }
                args.Add(input);
                ExternalTools.Run("gs", args.ToArray());
                if (!File.Exists(output))
                    throw new InvalidOperationException("ghostscript wrote no output.");
                ReplaceData(File.ReadAllBytes(output));
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>Drops cached copies (import source, temporary file); the document stays usable.</summary>
        public void FreeMemory()
        {
            importSource = null;
            DeleteSnapshot();
        }

        public void Dispose()
        {
            FreeMemory();
            GC.SuppressFinalize(this);
        }

        ~Document()
        {
            DeleteSnapshot();
        }
    }

    /// <summary>Excel output: one worksheet per page, one row per text line, cells split at gaps of two or more spaces.</summary>
    internal static class ExcelWriter
    {
        public static void Write(Document document, ExcelSaveOptions options, string outputFileName)
        {
            string pdf = document.SnapshotFile;
            using (var workbook = new ClosedXML.Excel.XLWorkbook())
            {
                ClosedXML.Excel.IXLWorksheet sheet = null;
                int row = 0;
                for (int p = 1; p <= document.PageList.Count; p++)
                {
                    if (sheet == null || !options.MinimizeTheNumberOfWorksheets)
                    {
                        sheet = workbook.Worksheets.Add("Sheet" + (workbook.Worksheets.Count + 1));
                        row = 0;
                    }
                    var lines = Poppler.PageText(pdf, p, true).Replace("\r", "").Split('\n').ToList();
                    while (lines.Count > 0 && lines[lines.Count - 1].Trim().Length == 0)
                        lines.RemoveAt(lines.Count - 1);
                    foreach (string line in lines)
                    {
                        row++;
                        var cells = Regex.Split(line.Trim(), " {2,}");
                        for (int c = 0; c < cells.Length; c++)
                        {
                            if (cells[c].Length > 0)
                                sheet.Cell(row, c + 1).SetValue(cells[c]);
                        }
                    }
                }
                if (workbook.Worksheets.Count == 0)
                    workbook.Worksheets.Add("Sheet1");
                var ms = new MemoryStream();
                workbook.SaveAs(ms);
                File.WriteAllBytes(outputFileName, ms.ToArray());
            }
        }
    }
}
