// Stand-in for Aspose.Cells.Drawing (a sheet's pictures: read and replace their image data).
// Backed by ClosedXML's worksheet pictures.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;

namespace Aspose.Cells.Drawing
{
    /// <summary>The sheet's pictures in their order when the collection was taken.</summary>
    public class PictureCollection
    {
        private readonly List<Picture> pictures;
        internal PictureCollection(IXLWorksheet sheet)
        {
            pictures = sheet.Pictures.Select(p => new Picture(p)).ToList();
        }

        public int Count => pictures.Count;

        public Picture this[int index] => pictures[index];
    }

    public class Picture
    {
        private IXLPicture picture;
        internal Picture(IXLPicture picture) { this.picture = picture; }

        /// <summary>
        /// The image file's bytes. Setting new bytes (any format ClosedXML reads) puts the new image
        /// in the same place with the same name, anchor and displayed size.
        /// </summary>
        public byte[] Data
        {
            get => picture.ImageStream.ToArray();
            set
            {
                IXLPicture old = picture;
                IXLWorksheet sheet = old.Worksheet;
                string name = old.Name;
                XLPicturePlacement placement = old.Placement;
                int left = old.Left, top = old.Top, width = old.Width, height = old.Height;
                IXLCell from = placement == XLPicturePlacement.FreeFloating ? null : old.TopLeftCell;
                var fromOffset = from == null ? default : old.GetOffset(XLMarkerPosition.TopLeft);
                IXLCell to = placement == XLPicturePlacement.MoveAndSize ? old.BottomRightCell : null;
                var toOffset = to == null ? default : old.GetOffset(XLMarkerPosition.BottomRight);
                // Added before the old one goes, so data ClosedXML cannot read leaves the sheet as it was.
                picture = sheet.Pictures.Add(new MemoryStream(value));
                sheet.Pictures.Delete(old);
                picture.Name = name;
                if (to != null)
                    picture.MoveTo(from, fromOffset, to, toOffset);
                else
                {
                    if (from == null)
                        picture.MoveTo(left, top);
                    else
                        picture.MoveTo(from, fromOffset);
                    picture.WithSize(width, height);
                }
                picture.Placement = placement;
            }
        }
    }
}
