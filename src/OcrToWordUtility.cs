/*
 * Recognizes text in an image by running the tesseract command line with Simplified Chinese plus
 * English and reading the result from its standard output. Each recognized line then becomes a
 * paragraph of a new Aspose.Words document saved at docPath. A nonzero exit code returns false.
 * Any exception, such as tesseract not being found, is logged and also returns false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace PDFConvert.Common
{
    /// <summary>
    /// 图片文字识别并写入Word。识别由本机的 Tesseract 完成（中文、英文）；在线识别服务不在本库中。
    /// </summary>
    public static class OcrToWordUtility
    {
        /// <summary>
        /// 识别图片中的文字，按行写入 docPath 的Word文档，成功返回 true
        /// </summary>
        public static bool WriteToWordByBaiDuAndTesseract(string imagePath, string docPath)
        {
            try
            {
                // The output name "stdout" makes tesseract print the text instead of writing a
                // file. The quotes keep an image path that contains spaces as one argument.
                var startInfo = new ProcessStartInfo("tesseract", $"\"{imagePath}\" stdout -l chi_sim+eng")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    CreateNoWindow = true,
                };
                string text;
                using (var process = Process.Start(startInfo))
                {
                    // Standard error is drained in the background while standard output is read to
                    // its end. This prevents a full error pipe from stalling the process and
                    // leaving ReadToEnd waiting forever.
                    process.StandardError.ReadToEndAsync();
                    text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        return false;
                }
                var doc = new Aspose.Words.Document();
                var builder = new Aspose.Words.DocumentBuilder(doc);
                // Carriage returns are dropped and outer whitespace trimmed. For example,
                // "a\r\n\r\nb\r\n" becomes the paragraphs "a", "" and "b". Empty output still
                // writes one empty paragraph.
                foreach (string line in text.Replace("\r", "").Trim().Split('\n'))
                    builder.Writeln(line);
                doc.Save(docPath);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.ToString(), false);
                return false;
            }
        }
    }
}
