// Stand-in for Aspose.Slides images (the presentation's image collection and its pictures).
// Backed by DocumentFormat.OpenXml image parts (one entry per distinct picture of the slides, layouts and masters)
// and System.Drawing for the picture itself.
using System;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using Stubs;

namespace Aspose.Slides
{
    public class ImageCollection
    {
        private readonly List<PPImage> _images = new List<PPImage>();

        internal ImageCollection(Presentation presentation)
        {
            var byPart = new Dictionary<ImagePart, PPImage>();
            var seen = new HashSet<OpenXmlPart>();
            var queue = new Queue<OpenXmlPartContainer>();
            queue.Enqueue(presentation.Part);
            while (queue.Count > 0)
            {
                var container = queue.Dequeue();
                foreach (var pair in container.Parts)
                {
                    if (pair.OpenXmlPart is ImagePart image)
                    {
                        // SVG pictures come with a raster fallback picture, which is the one listed.
                        if (image.ContentType == "image/svg+xml")
                            continue;
                        if (!byPart.TryGetValue(image, out var entry))
                        {
                            entry = new PPImage(presentation, image);
                            byPart.Add(image, entry);
                            _images.Add(entry);
                        }
                        entry.Uses.Add(new KeyValuePair<OpenXmlPartContainer, string>(container, pair.RelationshipId));
                    }
                    else if (seen.Add(pair.OpenXmlPart))
                        queue.Enqueue(pair.OpenXmlPart);
                }
            }
        }

        public int Count => _images.Count;

        public PPImage this[int index] => _images[index];
    }

    public class PPImage
    {
        private readonly Presentation _presentation;
        private ImagePart _part;

        internal PPImage(Presentation presentation, ImagePart part)
        {
            _presentation = presentation;
            _part = part;
        }

        /// <summary>The parts that show the picture, with their relationship ids.</summary>
        internal List<KeyValuePair<OpenXmlPartContainer, string>> Uses { get; } = new List<KeyValuePair<OpenXmlPartContainer, string>>();

        /// <summary>A new System.Drawing image decoded from the picture's data.</summary>
        public System.Drawing.Image SystemImage
        {
            get
            {
                using (var stream = _part.GetStream())
                    return System.Drawing.Image.FromStream(new MemoryStream(ExternalTools.ReadAll(stream)));
            }
        }

        /// <summary>Replaces the picture's data everywhere it is shown; the data may be of another image format.</summary>
        public void ReplaceImage(byte[] newImageData)
        {
            string contentType = ExternalTools.ImageContentType(newImageData)
                ?? throw new ArgumentException("The data is not a picture.", nameof(newImageData));
            if (contentType == _part.ContentType)
            {
                using (var ms = new MemoryStream(newImageData))
                    _part.FeedData(ms);
            }
            else
            {
                // A part's content type is fixed, so a new part takes the old one's place under the same ids.
                ImagePart replacement = null;
                foreach (var use in Uses)
                {
                    use.Key.DeletePart(use.Value);
                    if (replacement == null)
                    {
                        replacement = use.Key.AddNewPart<ImagePart>(contentType, use.Value);
                        using (var ms = new MemoryStream(newImageData))
                            replacement.FeedData(ms);
                    }
                    else
                        use.Key.CreateRelationshipToPart(replacement, use.Value);
                }
                _part = replacement;
            }
            _presentation.Changed();
        }
    }
}
