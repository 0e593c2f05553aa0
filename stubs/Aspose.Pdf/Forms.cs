// Stand-in for Aspose.Pdf.Forms (Form, SignatureField) and Aspose.Pdf.Annotations (WidgetAnnotation).
// Backed by PDFsharp: the widget annotations of each page, with field types read up their /Parent chain.
using System.Collections;
using System.Collections.Generic;
using PdfSharp.Pdf;

namespace Aspose.Pdf.Annotations
{
    /// <summary>A widget annotation (the visible part of a form field) on a page.</summary>
    public class WidgetAnnotation
    {
        internal WidgetAnnotation()
        {
        }
    }
}

namespace Aspose.Pdf.Forms
{
    /// <summary>A signature field.</summary>
    public sealed class SignatureField : Annotations.WidgetAnnotation
    {
        internal SignatureField()
        {
        }
    }

    /// <summary>The form fields of a document: its widget annotations, signature fields as SignatureField.</summary>
    public sealed class Form : IEnumerable<Annotations.WidgetAnnotation>
    {
        readonly List<Annotations.WidgetAnnotation> widgets = new List<Annotations.WidgetAnnotation>();

        internal Form(Document document)
        {
            foreach (PdfPage page in document.Work.Pages)
            {
                var annots = page.Elements.GetArray("/Annots");
                if (annots == null)
                    continue;
                for (int i = 0; i < annots.Elements.Count; i++)
                {
                    var annot = annots.Elements.GetDictionary(i);
                    if (annot == null || annot.Elements.GetName("/Subtype") != "/Widget")
                        continue;
                    string type = null;
                    int depth = 0;
                    for (var d = annot; d != null && type == null && depth < 32; d = d.Elements.GetDictionary("/Parent"), depth++)
                    {
                        if (d.Elements.ContainsKey("/FT"))
                            type = d.Elements.GetName("/FT");
                    }
                    widgets.Add(type == "/Sig" ? new SignatureField() : new Annotations.WidgetAnnotation());
                }
            }
        }

        public IEnumerator<Annotations.WidgetAnnotation> GetEnumerator() => widgets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
