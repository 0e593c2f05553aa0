using PDFConvert.Common.Converters;
using PDFConvert.Common.Enums;
using PDFConvert.Common.Models;
using System;
using System.IO;
using System.Text;
using ValdeLia.Utility.SoftUtility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDFConvert.Common.Tests
{
    public class AbstractConvertTests : JobTests
    {
        private class PathProbe : Pdf2Txt
        {
            public string PathOf(ItemInfomation item) => GetFilePath(item);
        }

        [Theory]
        [InlineData(".PDF", ConvertFormat.Pdf2Word, true)]
        [InlineData(".docx", ConvertFormat.Word2Pdf, true)]
        [InlineData(".png", ConvertFormat.PdfMerge, true)]
        [InlineData(".doc", ConvertFormat.Excel2Pdf, false)]
        [InlineData(".doc", ConvertFormat.Other2Word, false)]
        [InlineData(".pptx", ConvertFormat.Other2Excel, true)]
        public void CheckFileExtFollowsTheFormat(string ext, ConvertFormat format, bool allowed)
        {
            Assert.Equal(allowed, ConvertFactory.CreateConvert(format).CheckFileExt(ext, format));
        }

        [Fact]
        public void GetFileOutputFormatFollowsTheSettings()
        {
            var converter = ConvertFactory.CreateConvert(ConvertFormat.Pdf2Txt);
            var settings = SystemInfos.Singleton;
            settings.CurrentConverter = ConvertFormat.Pdf2Excel;
            settings.IsOutNewDocument = false;
            Assert.Equal(".xls", converter.GetFileOutputFormat(ConvertFormat.Pdf2Excel));
            settings.IsOutNewDocument = true;
            settings.CurrentConverter = ConvertFormat.Word2PPT;
            Assert.Equal(".pptx", converter.GetFileOutputFormat(ConvertFormat.Word2PPT));
            settings.CurrentConverter = ConvertFormat.Pdf2Word;
            Assert.Equal(".docx", converter.GetFileOutputFormat(ConvertFormat.Pdf2Word));
            settings.ImagesOutputFormat = "JPG";
            Assert.Equal(".jpg", converter.GetFileOutputFormat(ConvertFormat.Pdf2Img));
            settings.ImagesOutputFormat = "PNG";
            Assert.Equal("_压缩.pdf", converter.GetFileOutputFormat(ConvertFormat.PdfCompress));
        }

        [Fact]
        public void GetFilePathMakesAFreeNameOrTakesTheGivenOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var item = new ItemInfomation { SourceFilePath = "/in/report.pdf", FileConvertPath = folder };
            var probe = new PathProbe();

            SystemInfos.Singleton.CurrentConverter = ConvertFormat.Pdf2Txt;
            string first = probe.PathOf(item);
            Assert.Equal(Path.Combine(folder, "report.txt"), first);
            File.WriteAllText(first, "taken");
            Assert.Equal(Path.Combine(folder, "report(1).txt"), probe.PathOf(item));

            SystemInfos.Singleton.CurrentConverter = ConvertFormat.PdfCompress;
            Assert.Equal(Path.Combine(folder, "report_压缩.pdf"), probe.PathOf(item));
            SystemInfos.Singleton.CurrentConverter = ConvertFormat.PdfSplit;
            Assert.Equal(Path.Combine(folder, "report_PDF分割"), probe.PathOf(item));

            item.FileConvertOutputPath = "/out/given.txt";
            Assert.Equal("/out/given.txt", probe.PathOf(item));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void InitPageListCapsTrialPagesUntilPermitted()
        {
            var converter = ConvertFactory.CreateConvert(ConvertFormat.Pdf2Txt);
            SystemInfos.Singleton.MaxPage = 5;
            var item = new ItemInfomation { TotalPages = 10 };
            try
            {
                converter.InitPageList(item);
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, item.Pagelist);
                Assert.Equal(5, item.MaxConvertPages);

                item.PageRangeSave = "4-8";
                converter.InitPageList(item);
                Assert.Equal(new[] { 4, 5 }, item.Pagelist);

                converter.InitPageList(item, true, true);
                Assert.Equal(new[] { 4, 5, 6, 7, 8 }, item.Pagelist);

                item.PageRangeSave = null;
                converter.InitPageList(item, false);
                Assert.Empty(item.Pagelist);

                SoftUtility.SoftInfo.AllPermissions = true;
                converter.InitPageList(item);
                Assert.Equal(10, item.MaxConvertPages);
            }
            finally
            {
                SoftUtility.SoftInfo.AllPermissions = false;
            }
        }

        [Fact]
        public void AFailedPdfJobReportsAndLogsItsError()
        {
            var converter = ConvertFactory.CreateConvert(ConvertFormat.Pdf2Img);
            SystemInfos.Singleton.ImagesOutputFormat = "X" + Guid.NewGuid().ToString("N");
            var item = TestFiles.Item(converter, TestFiles.TextPdf);
            item.TotalPages = 7;
            string err = "";
            Assert.False(converter.Convert(item, ref err));
            Assert.Equal(item.Error.Message, err);
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SystemInfos.Singleton.TempDirName, DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains(item.Error.ToString(), File.ReadAllText(log, Encoding.Unicode));
        }

        [Theory]
        [InlineData("{\"msg\":\"ok\",\"count\":15}", "count", "int", "15")]
        [InlineData("{\"msg\":\"\",\"code\":200}", "msg", "string", "")]
        public void RemoteInfoSplitReadsOneField(string reply, string key, string type, string value)
        {
            Assert.Equal(value, Utility.remoteInfoSplit(reply, key, type));
        }

        [Fact]
        public void ARefusedPermissionPutsTheItemBackToReady()
        {
            var converter = ConvertFactory.CreateConvert(ConvertFormat.Pdf2Txt);
            var item = new ItemInfomation { SourceFilePath = "/no/such.pdf", PersentValue = 3 };
            string err = "";
            SystemInfos.Singleton.ActionForNonmemberAchieve = c => false;
            try
            {
                Assert.False(converter.Convert(item, ref err));
                Assert.Equal(StatusType.Ready, item.Status);
                Assert.Equal(0.0, item.PersentValue);
                Assert.Equal("", err);
            }
            finally
            {
                SystemInfos.Singleton.ActionForNonmemberAchieve = null;
            }
        }
    }
}
