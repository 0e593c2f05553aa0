// Stand-in for Aspose.Cells (Workbook, Worksheets, save options) as the library calls it.
// Backed by ClosedXML for the workbook itself (.xlsx open/save, sheets: add, copy, remove, clear,
// visibility) and by soffice for .xls in and out and for PDF output (only visible sheets print).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using Stubs;

namespace Aspose.Cells
{
    public enum SaveFormat { Auto, Pdf }

    public class PdfSaveOptions
    {
        public PdfSaveOptions(SaveFormat saveFormat) { }
        /// <summary>Each sheet is printed on one page that grows to hold the whole sheet.</summary>
        public bool OnePagePerSheet { get; set; }
        /// <summary>All columns of a sheet go on one page width; rows still paginate.</summary>
        public bool AllColumnsInOnePagePerSheet { get; set; }
        public Rendering.PdfOptimizationType OptimizationType { get; set; }
    }

    public class Font
    {
        private readonly XLWorkbook book;
        internal Font(XLWorkbook book) { this.book = book; }
        public string Name
        {
            set => book.Style.Font.FontName = value;
        }
    }

    public class Style
    {
        internal Style(XLWorkbook book) { Font = new Font(book); }
        public Font Font { get; }
    }

    public class Workbook : IDisposable
    {
        internal XLWorkbook Book;

        /// <summary>A new workbook with one empty sheet, "Sheet1".</summary>
        public Workbook()
        {
            Book = new XLWorkbook();
            Book.Worksheets.Add("Sheet1");
        }

        public Workbook(string file)
        {
            Book = Load(File.ReadAllBytes(file));
        }

        /// <summary>Reads the whole stream from its start (.xlsx, or .xls through soffice).</summary>
        public Workbook(Stream stream)
        {
            Book = Load(ExternalTools.ReadAll(stream));
        }

        private static XLWorkbook Load(byte[] data)
        {
            // An OLE compound file (D0 CF 11 E0) is an old .xls: soffice turns it into .xlsx first.
            if (data.Take(4).SequenceEqual(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }))
                data = ExternalTools.Soffice(data, "book.xls", "xlsx:Calc MS Excel 2007 XML", "MS Excel 97");
            return new XLWorkbook(new MemoryStream(data));
        }

        public WorksheetCollection Worksheets => new WorksheetCollection(this);

        public Style DefaultStyle => new Style(Book);

        /// <summary>Auto picks the format from the path's extension: .xls through soffice, otherwise .xlsx.</summary>
        public void Save(string fileName, SaveFormat saveFormat)
        {
            byte[] data = Path.GetExtension(fileName).Equals(".xls", StringComparison.OrdinalIgnoreCase) ? ToXls() : ToXlsx();
            File.WriteAllBytes(fileName, data);
        }

        /// <summary>Auto writes .xls to a file stream named .xls, otherwise .xlsx.</summary>
        public void Save(Stream stream, SaveFormat saveFormat)
        {
            bool xls = (stream as FileStream)?.Name.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) == true;
            ExternalTools.WriteAndRewind(stream, xls ? ToXls() : ToXlsx());
        }

        public void Save(Stream stream, PdfSaveOptions saveOptions)
        {
            ExternalTools.WriteAndRewind(stream, ToPdf(saveOptions));
        }

        private byte[] ToXlsx()
        {
            // Not disposed: ClosedXML reads a workbook's last saved stream again on its next save.
            var ms = new MemoryStream();
            Book.SaveAs(ms);
            if (!Book.Worksheets.Any(w => w.Pictures.Count > 0))
                return ms.ToArray();
            // ClosedXML keeps the drawing anchors of pictures deleted from a loaded workbook (as
            // Picture.Data does to replace one) while dropping their images: remove those anchors.
            var fixedUp = new MemoryStream();
            fixedUp.Write(ms.ToArray(), 0, (int)ms.Length);
            using (var doc = SpreadsheetDocument.Open(fixedUp, true))
                foreach (var drawings in doc.WorkbookPart.WorksheetParts.Select(p => p.DrawingsPart).Where(d => d?.WorksheetDrawing != null))
                {
                    var ids = new HashSet<string>(drawings.Parts.Select(p => p.RelationshipId));
                    var stale = drawings.WorksheetDrawing.Elements()
                        .Where(a => a.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Any(b => b.Embed != null && !ids.Contains(b.Embed.Value)))
                        .ToList();
                    stale.ForEach(a => a.Remove());
                    if (stale.Count > 0)
                        drawings.WorksheetDrawing.Save();
                }
            return fixedUp.ToArray();
        }

        private byte[] ToXls() => ExternalTools.Soffice(ToXlsx(), "book.xlsx", "xls:MS Excel 97");

        /// <summary>
        /// Prints the visible sheets with soffice from a copy of the workbook. OnePagePerSheet uses
        /// calc's whole-sheet export (one page per sheet, sized to the sheet), which prints hidden
        /// sheets too, so the copy drops them after turning the visible sheets' formulas into their
        /// values. Otherwise calc skips hidden sheets itself, and AllColumnsInOnePagePerSheet fits
        /// each sheet to one page wide.
        /// </summary>
        private byte[] ToPdf(PdfSaveOptions options)
        {
            var xlsx = new MemoryStream();
            bool whole;
            using (var copy = new XLWorkbook(new MemoryStream(ToXlsx())))
            {
                var visible = copy.Worksheets.Where(w => w.Visibility == XLWorksheetVisibility.Visible).ToList();
                if (visible.Count == 0)
                    visible.Add(copy.Worksheets.Add());
                foreach (var sheet in copy.Worksheets)
                    sheet.TabSelected = sheet.TabActive = false;
                visible[0].TabSelected = visible[0].TabActive = true;
                // Empty sheets print nothing (calc skips them); when nothing at all is left,
                // a blank page comes out, as Aspose does by default.
                whole = options.OnePagePerSheet && visible.Any(w => w.CellsUsed().Any() || w.Pictures.Count > 0);
                if (whole)
                {
                    foreach (var cell in visible.SelectMany(w => w.CellsUsed(c => c.HasFormula)).ToList())
                        cell.Value = FormulaValue(cell);
                    // The page ends at the last used column: widen it to hold text running over it.
                    foreach (var column in visible.Select(w => w.LastColumnUsed()).Where(c => c != null))
                    {
                        double width = column.Width;
                        if (column.AdjustToContents().Width < width)
                            column.Width = width;
                    }
                    foreach (var sheet in copy.Worksheets.Where(w => !visible.Contains(w) || !w.CellsUsed().Any() && w.Pictures.Count == 0).ToList())
                        sheet.Delete();
                }
                else if (options.AllColumnsInOnePagePerSheet)
                    foreach (var sheet in visible)
                        sheet.PageSetup.FitToPages(1, 0);
                copy.SaveAs(xlsx);
            }
            string target = whole
                ? "pdf:calc_pdf_Export:{\"SinglePageSheets\":{\"type\":\"boolean\",\"value\":\"true\"}}"
                : "pdf:calc_pdf_Export";
            return ExternalTools.Soffice(xlsx.ToArray(), "book.xlsx", target);
        }

        private static XLCellValue FormulaValue(IXLCell cell)
        {
            try { return cell.Value; }
            catch { return cell.CachedValue; }
        }

        public void Dispose()
        {
            Book?.Dispose();
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook owner;
        internal WorksheetCollection(Workbook owner) { this.owner = owner; }

        public int Count => owner.Book.Worksheets.Count;

        /// <summary>0-based position.</summary>
        public Worksheet this[int index] => new Worksheet(owner.Book.Worksheet(index + 1));

        public Worksheet this[string sheetName] =>
            owner.Book.TryGetWorksheet(sheetName, out var sheet) ? new Worksheet(sheet) : null;

        public Worksheet Add(string sheetName) => new Worksheet(owner.Book.Worksheets.Add(sheetName));

        public void Clear()
        {
            while (owner.Book.Worksheets.Count > 0)
                owner.Book.Worksheets.Delete(1);
        }

        /// <summary>Removes the named sheet; a name that is not there is ignored.</summary>
        public void RemoveAt(string name)
        {
            if (owner.Book.Worksheets.Contains(name))
                owner.Book.Worksheets.Delete(name);
        }

        public IEnumerator<Worksheet> GetEnumerator() =>
            owner.Book.Worksheets.Select(s => new Worksheet(s)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        internal IXLWorksheet Sheet;
        internal Worksheet(IXLWorksheet sheet) { Sheet = sheet; }

        public string Name => Sheet.Name;

        public bool IsVisible
        {
            get => Sheet.Visibility == XLWorksheetVisibility.Visible;
            set => Sheet.Visibility = value ? XLWorksheetVisibility.Visible : XLWorksheetVisibility.Hidden;
        }

        public Drawing.PictureCollection Pictures => new Drawing.PictureCollection(Sheet);

        /// <summary>
        /// Replaces this sheet's contents, formats and pictures with those of source (from another
        /// workbook); this sheet keeps its name and position.
        /// </summary>
        public void Copy(Worksheet source)
        {
            var book = (XLWorkbook)Sheet.Workbook;
            string name = Sheet.Name;
            int position = Sheet.Position;
            bool visible = IsVisible;
            Sheet.Delete();
            Sheet = source.Sheet.CopyTo(book, name, position);
            Sheet.TabSelected = Sheet.TabActive = false;
            IsVisible = visible;
        }
    }
}

namespace Aspose.Cells.Rendering
{
    public enum PdfOptimizationType { Standard }
}
