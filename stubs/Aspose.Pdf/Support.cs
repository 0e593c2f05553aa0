// Stand-in support for the Aspose.Pdf stand-in: internal helpers over poppler-utils (pdftoppm, pdftotext,
// pdfimages, pdffonts, pdfinfo), fontconfig (fc-match) and PDFsharp's font resolver. Not part of the Aspose API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Fonts;

namespace Stubs.AsposePdf
{
    internal static class Poppler
    {
        /// <summary>A caller's path with Windows separators, as the file system here needs it.</summary>
        public static string NativePath(string path) => Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;

        /// <summary>Renders the crop box of one page (1-based) of a PDF file to outFile: "png" or "jpeg" (with quality).</summary>
        public static void RenderPage(string pdf, int page, int dpi, string format, int quality, string outFile)
        {
            string dir = ExternalTools.NewTempDir();
            try
            {
                var args = new List<string> { "-f", page.ToString(), "-l", page.ToString(), "-r", dpi.ToString(), "-singlefile", "-cropbox" };
                if (format == "jpeg")
                {
                    args.Add("-jpeg");
                    args.Add("-jpegopt");
                    args.Add("quality=" + Math.Max(1, Math.Min(100, quality)));
                }
                else
                    args.Add("-png");
                args.Add(pdf);
                args.Add(Path.Combine(dir, "page"));
                ExternalTools.Run("pdftoppm", args.ToArray());
                string result = Directory.GetFiles(dir).FirstOrDefault();
                if (result == null)
                    throw new InvalidOperationException("pdftoppm produced no image for page " + page);
                if (File.Exists(outFile))
                    File.Delete(outFile);
                File.Move(result, outFile);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>The text of one page (1-based), as pdftotext gives it (layout keeps the columns).</summary>
        public static string PageText(string pdf, int page, bool layout)
        {
            string dir = ExternalTools.NewTempDir();
            try
            {
                string txt = Path.Combine(dir, "page.txt");
                var args = new List<string> { "-f", page.ToString(), "-l", page.ToString(), "-enc", "UTF-8" };
                if (layout)
                    args.Add("-layout");
                args.Add(pdf);
                args.Add(txt);
                ExternalTools.Run("pdftotext", args.ToArray());
                return File.ReadAllText(txt, Encoding.UTF8).TrimEnd('\f');
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>
        /// Extracts the images drawn on one page (1-based) as PNG files into dir, one per image object
        /// (soft masks and repeated uses of the same object are left out). Returns the files in page order.
        /// </summary>
        public static List<string> PageImages(string pdf, int page, string dir)
        {
            string list = ExternalTools.Run("pdfimages", "-list", "-f", page.ToString(), "-l", page.ToString(), pdf);
            ExternalTools.Run("pdfimages", "-png", "-f", page.ToString(), "-l", page.ToString(), pdf, Path.Combine(dir, "img"));
            var files = Directory.GetFiles(dir, "img-*").OrderBy(f => f, StringComparer.Ordinal).ToList();
            var rows = list.Split('\n').Skip(2).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(c => c.Length > 11).ToList();
            var result = new List<string>();
            var seen = new HashSet<string>();
            for (int i = 0; i < rows.Count && i < files.Count; i++)
            {
                string type = rows[i][2];
                string objectId = rows[i][10] + " " + rows[i][11];
                if (type != "image")
                    continue;
                if (objectId != "0 0" && !seen.Add(objectId))
                    continue;
                result.Add(files[i]);
            }
            return result;
        }

        /// <summary>Names of the fonts used in a PDF file, without subset prefixes.</summary>
        public static List<string> FontNames(string pdf)
        {
            string output = ExternalTools.Run("pdffonts", pdf);
            var names = new List<string>();
            foreach (string line in output.Split('\n').Skip(2))
            {
                if (line.Trim().Length == 0)
                    continue;
                // PDF font names hold no spaces, so the name is the first column.
                string name = line.Split(' ')[0];
                int plus = name.IndexOf('+');
                if (plus == 6)
                    name = name.Substring(7);
                if (name.Length > 0 && name != "[none]" && !names.Contains(name))
                    names.Add(name);
            }
            return names;
        }

        /// <summary>True when pdfinfo reports the file as encrypted or cannot read it without a password.</summary>
        public static bool IsEncrypted(string pdf)
        {
            try
            {
                string info = ExternalTools.Run("pdfinfo", pdf);
                return info.Split('\n').Any(l => l.StartsWith("Encrypted:") && l.Substring(10).Trim().StartsWith("yes"));
            }
            catch (InvalidOperationException ex) when (ex.Message.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Font files through fontconfig, handed to PDFsharp. A face key is "file|index"; TrueType collections are
    /// split into a single font, as PDFsharp reads only plain TrueType files.
    /// </summary>
    internal sealed class FontConfigResolver : IFontResolver
    {
        static readonly object Lock = new object();
        static readonly Dictionary<string, byte[]> Cache = new Dictionary<string, byte[]>();

        public static void Install()
        {
            lock (Lock)
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new FontConfigResolver();
            }
        }

        /// <summary>The face key of the font fontconfig picks for a family name and the characters of text.</summary>
        public static string Match(string family, string text)
        {
            string pattern = (family ?? "").Replace(":", " ").Replace("-", " ");
            var chars = (text ?? "").Where(c => !char.IsWhiteSpace(c) && !char.IsSurrogate(c)).Distinct().Take(64).Select(c => ((int)c).ToString("x"));
            string charset = string.Join(" ", chars);
            if (charset.Length > 0)
                pattern += ":charset=" + charset;
            string result = ExternalTools.Run("fc-match", "-f", "%{file}|%{index}", pattern).Trim();
            if (result.Length == 0 || !File.Exists(result.Split('|')[0]))
                throw new InvalidOperationException("fontconfig found no font for " + family);
            return result;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return familyName.Contains("|") ? new FontResolverInfo(familyName) : new FontResolverInfo(Match(familyName, null));
        }

        public byte[] GetFont(string faceName)
        {
            lock (Lock)
            {
                if (Cache.TryGetValue(faceName, out byte[] data))
                    return data;
                string[] parts = faceName.Split('|');
                byte[] file = File.ReadAllBytes(parts[0]);
                int index = parts.Length > 1 && int.TryParse(parts[1], out int i) ? i : 0;
                data = file.Length > 4 && Encoding.ASCII.GetString(file, 0, 4) == "ttcf" ? FontFromCollection(file, index) : file;
                Cache[faceName] = data;
                return data;
            }
        }

        static uint U32(byte[] b, int o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
        static int U16(byte[] b, int o) => b[o] << 8 | b[o + 1];
        static void Put32(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        /// <summary>Builds a stand-alone TrueType font from one face of a TrueType collection.</summary>
        static byte[] FontFromCollection(byte[] ttc, int index)
        {
            int start = (int)U32(ttc, 12 + 4 * index);
            int numTables = U16(ttc, start + 4);
            int headerLength = 12 + 16 * numTables;
            var output = new MemoryStream();
            var header = new byte[headerLength];
            Array.Copy(ttc, start, header, 0, headerLength);
            output.Write(header, 0, headerLength);
            for (int t = 0; t < numTables; t++)
            {
                int record = start + 12 + 16 * t;
                int offset = (int)U32(ttc, record + 8);
                int length = (int)U32(ttc, record + 12);
                Put32(header, 12 + 16 * t + 8, (uint)output.Length);
                output.Write(ttc, offset, length);
                while (output.Length % 4 != 0)
                    output.WriteByte(0);
            }
            byte[] result = output.ToArray();
            Array.Copy(header, 0, result, 0, headerLength);
            return result;
        }
    }
}
