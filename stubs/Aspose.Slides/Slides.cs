// Stand-in for Aspose.Slides slides (ISlide, the slide collection, slide size).
// Backed by DocumentFormat.OpenXml: the slide list of presentation.xml and the slide parts; a clone from another
// presentation copies the slide with its layout, master, theme and pictures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    /// <summary>
    /// ISlide declares no members in this stub, whereas the Aspose.Slides ISlide exposes the
    /// slide's shapes, slide number and other properties.
    /// </summary>
    public interface ISlide
    {
    }

    internal class Slide : ISlide
    {
        internal Slide(SlidePart part)
        {
            Part = part;
        }

        internal SlidePart Part { get; }
        internal bool Hidden => Part.Slide.Show?.Value == false;
    }

    public enum SlideSizeScaleType
    {
        /// <summary>
        /// Only DoNotScale is defined here; Aspose.Slides also offers EnsureFit and Maximize.
        /// </summary>
        DoNotScale,
    }

    /// <summary>The slide size of presentation.xml, in points.</summary>
    public class SlideSize
    {
        private const float EmuPerPoint = 12700f;
        private readonly Presentation _presentation;

        internal SlideSize(Presentation presentation) => _presentation = presentation;

        public System.Drawing.SizeF Size
        {
            get
            {
                var size = _presentation.Part.Presentation.SlideSize;
                return size == null ? new System.Drawing.SizeF(720, 540)
                    : new System.Drawing.SizeF(size.Cx.Value / EmuPerPoint, size.Cy.Value / EmuPerPoint);
            }
        }

        /// <summary>Sets the slide size; the shapes on the slides keep their size and place.</summary>
        public void SetSize(float width, float height, SlideSizeScaleType scaleType)
        {
            // scaleType is not read, so shapes are never rescaled. This matches what Aspose.Slides
            // does for DoNotScale, the only value defined here.
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? nameof(width) : nameof(height));
            var pres = _presentation.Part.Presentation;
            var size = pres.SlideSize;
            size.Cx = (int)Math.Round(width * EmuPerPoint);
            size.Cy = (int)Math.Round(height * EmuPerPoint);
            size.Type = null; // custom
            pres.Save();
            _presentation.Changed();
        }
    }

    /// <summary>
    /// This stub gives only Count, enumeration, RemoveAt and AddClone. The Aspose.Slides slide
    /// collection also has an indexer and methods such as AddEmptySlide and InsertClone.
    /// </summary>
    public class SlideCollection : IEnumerable<ISlide>
    {
        private static readonly MethodInfo AddNewPartMethod = typeof(OpenXmlPartContainer).GetMethods()
            .Single(m => m.Name == "AddNewPart" && m.IsGenericMethodDefinition && m.GetParameters().Length == 2);
        private readonly Presentation _presentation;

        internal SlideCollection(Presentation presentation) => _presentation = presentation;

        private PresentationPart Part => _presentation.Part;

        private IEnumerable<SlideId> Ids =>
            Part.Presentation.SlideIdList?.Elements<SlideId>() ?? Enumerable.Empty<SlideId>();

        internal List<Slide> Items =>
            Ids.Select(id => new Slide((SlidePart)Part.GetPartById(id.RelationshipId))).ToList();

        public int Count => Ids.Count();

        public IEnumerator<ISlide> GetEnumerator() => Items.Cast<ISlide>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void RemoveAt(int index)
        {
            var id = Ids.ElementAt(index);
            id.Remove();
            Part.Presentation.Save();
            Part.DeletePart(id.RelationshipId);
            _presentation.Changed();
        }

        /// <summary>
        /// Adds a copy of a slide of another presentation at the end. It brings its layout, master and theme along
        /// (once per presentation); notes and comments are not copied.
        /// </summary>
        public ISlide AddClone(ISlide sourceSlide)
        {
            var source = (Slide)sourceSlide;
            var pres = Part.Presentation;
            string relId = NewRelationshipId(Part);
            var part = (SlidePart)Copy(source.Part, Part, relId, true);
            var list = pres.SlideIdList;
            uint next = Math.Max(256u, list.Elements<SlideId>().Select(s => s.Id.Value + 1).DefaultIfEmpty(256u).Max());
            list.Append(new SlideId { Id = next, RelationshipId = relId });
            pres.Save();
            _presentation.Changed();
            return new Slide(part);
        }

        private static string NewRelationshipId(OpenXmlPartContainer container)
        {
            var used = new HashSet<string>(container.Parts.Select(p => p.RelationshipId)
                .Concat(container.ExternalRelationships.Select(r => r.Id))
                .Concat(container.HyperlinkRelationships.Select(r => r.Id))
                .Concat(container.DataPartReferenceRelationships.Select(r => r.Id)));
            int n = used.Count + 1;
            while (used.Contains("rId" + n)) n++;
            return "rId" + n;
        }

        /// <summary>
        /// Copies a part of another presentation under parent with the relationship id. Parts that were copied
        /// before are referred to instead of copied again.
        /// </summary>
        private OpenXmlPart Copy(OpenXmlPart source, OpenXmlPartContainer parent, string relId, bool root)
        {
            if (!root)
            {
                if (_presentation.Imported.TryGetValue(source, out var known))
                {
                    parent.CreateRelationshipToPart(known, relId);
                    return known;
                }
            }
            OpenXmlPart part = source is ExtendedPart
                ? parent.AddExtendedPart(source.RelationshipType, source.ContentType,
                    System.IO.Path.GetExtension(source.Uri.OriginalString), relId)
                : (OpenXmlPart)InvokeUnwrapped(AddNewPartMethod.MakeGenericMethod(source.GetType()), parent,
                    source.ContentType, relId);
            if (!root)
                _presentation.Imported[source] = part;
            using (var stream = source.GetStream())
                part.FeedData(stream);
            foreach (var child in source.Parts)
            {
                // Notes and comments belong to the source deck's lists; links to other slides are dropped.
                if (child.OpenXmlPart is NotesSlidePart || child.OpenXmlPart is SlideCommentsPart
                    || child.OpenXmlPart is PowerPointCommentPart || child.OpenXmlPart is SlidePart)
                    continue;
                Copy(child.OpenXmlPart, part, child.RelationshipId, false);
            }
            foreach (var r in source.ExternalRelationships)
                part.AddExternalRelationship(r.RelationshipType, r.Uri, r.Id);
            foreach (var r in source.HyperlinkRelationships)
                part.AddHyperlinkRelationship(r.Uri, r.IsExternal, r.Id);
            if (part is SlideMasterPart master)
                AddMaster(master);
            return part;
        }

        private static object InvokeUnwrapped(MethodInfo method, object target, params object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>Lists a copied master in presentation.xml, with master and layout ids unique in the deck.</summary>
        private void AddMaster(SlideMasterPart master)
        {
            var pres = Part.Presentation;
            var others = Part.SlideMasterParts.Where(m => m != master).ToList();
            uint next = (pres.SlideMasterIdList?.Elements<SlideMasterId>().Select(m => m.Id.Value) ?? Enumerable.Empty<uint>())
                .Concat(others.SelectMany(m => m.SlideMaster.SlideLayoutIdList?.Elements<SlideLayoutId>()
                    .Select(l => l.Id.Value) ?? Enumerable.Empty<uint>()))
                .Select(id => id + 1).DefaultIfEmpty(2147483648u).Max();
            if (next < 2147483648u) next = 2147483648u;
            if (pres.SlideMasterIdList == null)
                pres.PrependChild(new SlideMasterIdList());
            string relId = NewRelationshipId(Part);
            Part.CreateRelationshipToPart(master, relId);
            pres.SlideMasterIdList.Append(new SlideMasterId { Id = next++, RelationshipId = relId });
            foreach (var layoutId in master.SlideMaster.SlideLayoutIdList?.Elements<SlideLayoutId>() ?? Enumerable.Empty<SlideLayoutId>())
                layoutId.Id = next++;
            master.SlideMaster.Save();
            pres.Save();
        }
    }
}
