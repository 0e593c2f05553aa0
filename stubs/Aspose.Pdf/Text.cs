// Stand-in for Aspose.Pdf.Text (TextAbsorber, fonts, font repository and substitutions, text state).
// Backed by poppler's pdftotext (page text, via Page.Accept) and fontconfig (fc-match) for finding fonts.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Aspose.Pdf.Text
{
    /// <summary>Collects the text of the page it is passed to (Page.Accept).</summary>
    public class TextAbsorber
    {
        public string Text { get; internal set; } = "";
    }

    /// <summary>Named by a using alias in the callers (Pdf2Img) but not otherwise used.</summary>
    public enum FontStyle
    {
    }

    public enum FontStyles
    {
        Regular = 0,
    }

    public sealed class Font
    {
        internal Font(string fontName)
        {
            FontName = fontName;
        }

        public string FontName { get; }
    }

    public class SimpleFontSubstitution
    {
        internal readonly string OriginalFontName, SubstitutionFontName;

        public SimpleFontSubstitution(string originalFontName, string substitutionFontName, bool substituteOnlyWhenNotAvailable)
        {
            OriginalFontName = originalFontName;
            SubstitutionFontName = substitutionFontName;
        }
    }

    public static class FontRepository
    {
        public static List<SimpleFontSubstitution> Substitutions { get; } = new List<SimpleFontSubstitution>();

        /// <summary>
        /// Finds a font by name (after any registered substitution) through fontconfig, which, like a system
        /// font mapper, answers with its closest installed font; throws when fontconfig finds none.
        /// </summary>
        public static Font FindFont(string fontName)
        {
            string name = fontName;
            lock (Substitutions)
            {
                var substitution = Substitutions.LastOrDefault(s => string.Equals(s.OriginalFontName, fontName, StringComparison.OrdinalIgnoreCase));
                if (substitution != null)
                    name = substitution.SubstitutionFontName;
            }
            string family = ExternalTools.Run("fc-match", "-f", "%{family}", name.Replace(":", " ")).Trim();
            if (family.Length == 0)
                throw new InvalidOperationException("Font " + fontName + " was not found.");
            return new Font(name);
        }
    }

    public sealed class TextState
    {
        public Color ForegroundColor { get; set; }
        public float FontSize { get; set; } = 12;
        public Font Font { get; set; }
        public FontStyles FontStyle { get; set; }
    }
}
