using ValdeLia.Helper;
using ValdeLia.Utility.General;
using System.Diagnostics;
using System.IO;

namespace PDFConvert.Common
{
    /// <summary>
    /// Runs the external pngquant program to compress PNG images.
    /// </summary>
    public class PngQuant
    {
        protected static string SoftName { get; set; } = "pngquant.exe";

        public static Process PngCompress(string filePath, string outPath, int quality, bool isRealQuality = false)
        {
            // Any existing output is deleted first, so a stale file cannot be mistaken for this
            // run's result.
            if (File.Exists(outPath)) File.Delete(outPath);

            // Unless isRealQuality is set, the minimum quality is five below the target. Example:
            // 80 gives the range 75-80; quality of 5 or less gives a single-value range.
            int qualityMin = quality - 5 > 0 && !isRealQuality ? quality - 5 : quality;
            string arguments = $"-o {outPath.PathAddQuotes()} --quality {qualityMin}-{quality} {filePath.PathAddQuotes()}";
            var process = ProcessHelper.Start(SoftName, arguments);

            // Blocks until pngquant exits; a null process is returned unchanged when the start
            // fails.
            process?.WaitForExit();
            return process;
        }
    }
}
