using PDFConvert.Common.BllConvert;
using System.Collections.Generic;
using Xunit;

namespace PDFConvert.Common.Tests
{
    public class PageRangeTests
    {
        [Theory]
        [InlineData("1,3-5", new[] { 1, 3, 4, 5 })]
        [InlineData("5-3，7", new[] { 3, 4, 5, 7 })]
        [InlineData("2;2，x", new[] { 2, 2 })]
        [InlineData("1,-5,9", new[] { 1, 5, 9 })]
        [InlineData("", new int[0])]
        public void GetPageExpandsRanges(string range, int[] pages)
        {
            Assert.Equal(new List<int>(pages), FPageNum.GetPage(range));
        }

        [Theory]
        [InlineData("３－５，，1", "1,3-5")]
        [InlineData(" 07 , 2--4 ", "2-4,7")]
        [InlineData("4;2", "2;4")]
        [InlineData("3,x,0,1", "1,3")]
        public void StrRemoveTrimCleansAndSorts(string text, string expected)
        {
            Assert.Equal(expected, FPageNum.StrRemoveTrim(text));
        }

        [Theory]
        [InlineData("1,2,3,5", "1-3,5")]
        [InlineData("3-4,1-2,8", "1-4,8")]
        [InlineData("0", "")]
        [InlineData(null, "")]
        public void StrMergeNumJoinsNeighbours(string text, string expected)
        {
            Assert.Equal(expected, FPageNum.StrMergeNum(text));
        }

        [Fact]
        public void VerifyNumberAcceptsOnlyPageText()
        {
            Assert.True(FPageNum.VerifyNumber("1-3;5", true));
            Assert.True(FPageNum.VerifyNumber("1-3；5", false));
            Assert.False(FPageNum.VerifyNumber("abc", true));
        }

        [Fact]
        public void VerifyValidateRejectsPagesBeyondTheCountOrOutOfOrder()
        {
            string err = "";
            Assert.True(FPageNum.VerifyValidate("a", "1-3,5", 5, ref err));
            Assert.False(FPageNum.VerifyValidate("a", "2-7", 5, ref err));
            Assert.Contains("7", err);
            Assert.False(FPageNum.VerifyValidate("a", "5;1", 5, ref err));
            Assert.StartsWith("所输入的数字必须是从小到大排列的", err);
            Assert.False(FPageNum.VerifyValidate("a", "pages", 5, ref err));
        }

        [Theory]
        [InlineData("3-5", 10, "1-2,6-10")]
        [InlineData("1,4", 6, "2-3,5-6")]
        [InlineData("", 6, "")]
        public void NumberDeductionGivesTheOtherPages(string text, int count, string expected)
        {
            Assert.Equal(expected, FPageNum.NumberDeduction(text, null, count));
        }

        [Fact]
        public void AnalyzeIntervalClipsTheLastGroup()
        {
            Assert.Equal("1-3", FPageNum.AnalyzeInterval(1, 10, 3));
            Assert.Equal("9-10", FPageNum.AnalyzeInterval(9, 10, 3));
            Assert.Equal("", FPageNum.AnalyzeInterval(1, 2, 3));
            Assert.Equal("3", FPageNum.AnalyzeOddEven(3, true));
            Assert.Equal("", FPageNum.AnalyzeOddEven(3, false));
        }

        [Fact]
        public void GetFilePageCountOfAMissingFileIsMinusTwo()
        {
            Assert.Equal(-2, FPageNum.GetFilePageCount("/no/such/file.pdf"));
        }
    }
}
