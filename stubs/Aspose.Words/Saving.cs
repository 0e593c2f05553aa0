// Stand-in for Aspose.Words.Saving (SaveOptions, PdfSaveOptions and their enums).
// Backed by soffice's writer_pdf_Export filter: the options that have an equivalent there are passed
// on as filter options (JPEG quality, lossless or JPEG images, tagged PDF).
using System.Collections.Generic;

namespace Aspose.Words.Saving
{
    /// <summary>soffice 7.4 writes PDF 1.6 at most: kept, not used.</summary>
    public enum PdfCompliance { Pdf17 }

    public enum PdfFontEmbeddingMode { EmbedAll }

    public enum PdfImageCompression { Auto, Jpeg }

    public enum PdfTextCompression { None }

    public class PdfSaveOptions
    {
        public SaveFormat SaveFormat { get; set; } = SaveFormat.Pdf;
        public int JpegQuality { get; set; } = 95;
        public PdfCompliance Compliance { get; set; } = PdfCompliance.Pdf17;
        /// <summary>No soffice equivalent: kept, not used.</summary>
        public bool CreateNoteHyperlinks { get; set; }
        public bool ExportDocumentStructure { get; set; }
        /// <summary>soffice always embeds the fonts it uses.</summary>
        public PdfFontEmbeddingMode FontEmbeddingMode { get; set; } = PdfFontEmbeddingMode.EmbedAll;
        public PdfImageCompression ImageCompression { get; set; } = PdfImageCompression.Auto;
        /// <summary>No soffice equivalent (it always compresses page content): kept, not used.</summary>
        public PdfTextCompression TextCompression { get; set; }

        /// <summary>The soffice --convert-to target with these options as writer_pdf_Export filter options.</summary>
        internal string SofficeTarget()
        {
            var options = new List<string>
            {
                Option("Quality", "long", JpegQuality.ToString()),
                // Auto keeps pictures lossless; Jpeg recompresses them at JpegQuality.
                Option("UseLosslessCompression", "boolean", ImageCompression == PdfImageCompression.Auto ? "true" : "false"),
                Option("UseTaggedPDF", "boolean", ExportDocumentStructure ? "true" : "false"),
            };
            return "pdf:writer_pdf_Export:{" + string.Join(",", options) + "}";
        }

        private static string Option(string name, string type, string value) =>
            "\"" + name + "\":{\"type\":\"" + type + "\",\"value\":\"" + value + "\"}";
    }
}
