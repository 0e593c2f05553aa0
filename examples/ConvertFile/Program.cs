// Runs one conversion of the library as the converter's window does:
// ConvertFile <converter> <output folder> <input file>... [options] [Name=Value]...
using PDFConvert.Common;
using PDFConvert.Common.BllConvert;
using PDFConvert.Common.Converters;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using ValdeLia.Utility.SoftUtility;

namespace ConvertFile
{
    internal static class Program
    {
        /// <summary>
        /// Printed when fewer than three positional arguments remain and after an unknown converter
        /// name. Both cases exit with code 2, while a failed file or conversion exits with 1.
        /// </summary>
        private const string Usage =
@"usage: ConvertFile <converter> <output folder> <input file>... [options] [Name=Value]...
  <converter>            a ConvertFormat name (Pdf2Word, PdfMerge, Word2Pdf, ...) or WordCompress, ExcelCompress, PPTCompress
  --pages <range>        page range, such as 1-3,5
  --password <text>      the input's open password
  --new-password <text>  the password PdfEncrypt sets
  --stamp <text>         the text PdfStamp stamps
  --stamp-image <file>   the picture PdfStamp stamps
  Name=Value             a SystemInfos setting (IsImagesPDF=true, ImagesOutputFormat=JPG, ...),
                         else a converter property (Location=Tiled, RotateAngle=45, ...),
                         else an item property (Pattern=PdfSplitByPage, ...)";

        /// <summary>
        /// These names are refused even though SystemInfos or the converter has such properties.
        /// They get the same "unknown setting" message as names that match nothing.
        /// </summary>
        private static readonly string[] TrialSettings = { "MaxPage", "IsNeedToAddStamp", "IsNeedToCheck", "IsContinueWhenReturnFalse" };

        /// <summary>
        /// Arguments are parsed first, then the converter is created and one item is built per
        /// input. Settings are applied before page counts are read, the page range is checked
        /// against those counts, and only then does the single Convert call run.
        /// </summary>
        private static int Main(string[] args)
        {
            var files = new List<string>();
            var settings = new List<string[]>();
            string pages = null, password = null, newPassword = null, stampText = null, stampImage = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // Each option takes the next argument as its value, and ++i makes the loop
                    // skip that value.
                    case "--pages": pages = args[++i]; break;
                    case "--password": password = args[++i]; break;
                    case "--new-password": newPassword = args[++i]; break;
                    case "--stamp": stampText = args[++i]; break;
                    case "--stamp-image": stampImage = args[++i]; break;
                    default:
                        // An argument with "=" counts as a setting only when no file by that name
                        // exists, so such an input path still goes to files. Splitting into at
                        // most two parts keeps later '=' in the value, so "A=b=c" gives ["A",
                        // "b=c"].
                        if (args[i].Contains("=") && !File.Exists(args[i]))
                            settings.Add(args[i].Split(new[] { '=' }, 2));
                        else
                            files.Add(args[i]);
                        break;
                }
            }
            // files[0] is the converter, files[1] the output folder, and the rest the inputs, so
            // fewer than three leaves nothing to convert.
            if (files.Count < 3)
            {
                Console.WriteLine(Usage);
                return 2;
            }

            AbstractConvert converter;
            // The compress names are matched first because they are not ConvertFormat members.
            // Enum.TryParse is case-sensitive here, and it also accepts a numeric string.
            switch (files[0])
            {
                case "WordCompress": converter = new WordCompress(); break;
                case "ExcelCompress": converter = new ExcelCompress(); break;
                case "PPTCompress": converter = new PPTCompress(); break;
                default:
                    if (!Enum.TryParse(files[0], out ConvertFormat format))
                    {
                        Console.WriteLine($"unknown converter: {files[0]}\n{Usage}");
                        return 2;
                    }
                    // Stored before the factory call so later readers such as GetDocumentExt see
                    // this run's format. The compress branches leave the previous value.
                    SystemInfos.Singleton.CurrentConverter = format;
                    converter = ConvertFactory.CreateConvert(format);
                    break;
            }
            // Only PdfStamp reads the stamp options, so they are ignored for other converters.
            // Without --stamp the text becomes "" rather than null.
            if (converter is PdfStamp stamp)
            {
                stamp.TextStampValue = stampText ?? "";
                if (stampImage != null)
                {
                    try
                    {
                        // An unreadable picture ends the run with code 1 before the output folder
                        // is created.
                        stamp.ImageStampValue = new Bitmap(stampImage);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"{stampImage}: {ex.Message}");
                        return 1;
                    }
                }
            }

            // A relative folder is resolved against the current directory. CreateDirectory leaves
            // an existing folder as it is.
            string outputFolder = Path.GetFullPath(files[1]);
            Directory.CreateDirectory(outputFolder);
            // FileIndex counts inputs from 0. All items share the same converter instance and the
            // same password pair.
            var items = files.Skip(2).Select((file, index) => new ItemInfomation
            {
                SourceFilePath = Path.GetFullPath(file),
                FileConvertPath = outputFolder,
                FileIndex = index,
                Password = password,
                OwnPassword = newPassword,
                Converter = converter,
            }).ToArray();
            // The Office compress jobs have no ConvertFormat to name their output by, so the
            // output path is given as the window gives it: the source name with "_压缩".
            if (converter is WordCompress || converter is ExcelCompress || converter is PPTCompress)
                foreach (var item in items)
                    item.FileConvertOutputPath = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(item.SourceFilePath) + "_压缩" + Path.GetExtension(item.SourceFilePath));

            foreach (var setting in settings)
            {
                // The lookup order is SystemInfos, the converter, then the items, then their
                // OfficeOptions. The first object with a public property of that exact name
                // decides the target, so a name present on both SystemInfos and the converter goes
                // to SystemInfos.
                object[] targets = new object[] { SystemInfos.Singleton, converter }.Concat(items).Concat(items.Select(i => i.OfficeOptions)).ToArray();
                var target = targets.FirstOrDefault(t => t.GetType().GetProperty(setting[0]) != null);
                // The trial limits are not settings of the example.
                if (target == null || TrialSettings.Contains(setting[0]))
                {
                    Console.WriteLine($"unknown setting: {setting[0]}");
                    return 2;
                }
                // An item's setting, or its Office option, is given to every item.
                foreach (var t in targets.Where(o => o.GetType() == target.GetType()))
                {
                    var property = t.GetType().GetProperty(setting[0]);
                    // The text is parsed with the property type's TypeConverter using the
                    // invariant culture. For example, "true" becomes a bool, "45" an int, "Tiled"
                    // an enum member, and "JPG" stays a string.
                    property.SetValue(t, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(setting[1]));
                }
            }

            // This is set after the settings, and IsNeedToAddStamp is also refused as a setting,
            // so only the license permission decides it.
            converter.IsNeedToAddStamp = !SoftUtility.SoftInfo.AllPermissions;
            foreach (var item in items)
            {
                try
                {
                    // Page counts are read for every input before anything converts. One
                    // unreadable input stops the whole run with code 1.
                    item.TotalPages = converter.GetPageCount(item);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"{Path.GetFileName(item.SourceFilePath)}: {ex.Message}");
                    return 1;
                }
                Console.WriteLine($"{Path.GetFileName(item.SourceFilePath)}: {item.TotalPages} pages");
            }

            // err first receives a page-range message from VerifyValidate and is then passed to
            // Convert.
            string err = "";
            // A typed range is checked and cleaned as the window does, against each file whose
            // page count is known.
            if (pages != null)
            {
                // The syntax check runs on the raw text before StrRemoveTrim cleans it. The
                // cleaned text is then checked against each known page count and stored on every
                // item. Without --pages, PageRangeSave keeps its "" default.
                if (!FPageNum.VerifyNumber(pages, true))
                {
                    Console.WriteLine($"--pages {pages}: not page numbers");
                    return 1;
                }
                pages = FPageNum.StrRemoveTrim(pages);
                foreach (var item in items)
                {
                    if (item.TotalPages > 0 && !FPageNum.VerifyValidate(Path.GetFileName(item.SourceFilePath), pages, item.TotalPages, ref err))
                    {
                        Console.WriteLine(err);
                        return 1;
                    }
                    item.PageRangeSave = pages;
                }
            }
            // PdfMerge and PdfExtract work on the whole list, as the window hands it to them.
            bool isListJob = items.Length > 1 || converter is PdfMerge || converter is PdfExtract;
            // Several inputs, or a single input with PdfMerge or PdfExtract, use the list
            // overload; one input with any other converter uses the single-item overload. For
            // example, one file with PdfMerge still goes through the list overload.
            bool result = isListJob ? converter.Convert(items, ref err) : converter.Convert(items[0], ref err);
            Console.WriteLine($"result: {result}");
            Console.WriteLine($"error: {err}");
            // FileConvertPath is printed after the conversion, when it holds whatever the
            // converter left there rather than the folder set above.
            foreach (var item in items)
                Console.WriteLine($"{Path.GetFileName(item.SourceFilePath)}: {item.Status} {item.FileConvertPath} {item.FileEstimateSize}");
            // The exit code follows only Convert's return value; per-item statuses do not affect
            // it.
            return result ? 0 : 1;
        }
    }
}
