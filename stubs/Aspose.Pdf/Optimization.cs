// Stand-in for Aspose.Pdf.Optimization (options of Document.OptimizeResources, which ghostscript carries out).
namespace Aspose.Pdf.Optimization
{
    /// <summary>
    /// This stub lacks Aspose's SubsetFonts option.
    /// </summary>
    public class OptimizationOptions
    {
        public bool RemoveUnusedObjects { get; set; }
        public bool RemoveUnusedStreams { get; set; }
        public bool UnembedFonts { get; set; }
        public bool LinkDuplcateStreams { get; set; }
        public bool AllowReusePageContent { get; set; }
        public ImageCompressionOptions ImageCompressionOptions { get; } = new ImageCompressionOptions();
    }

    public class ImageCompressionOptions
    {
        public bool CompressImages { get; set; }
        public int ImageQuality { get; set; } = 100;
        public bool ResizeImages { get; set; }
        public int MaxResolution { get; set; } = 300;
    }
}
