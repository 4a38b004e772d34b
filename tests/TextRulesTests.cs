using Xunit;

namespace Tests
{
    public class TextRulesTests
    {
        [Theory]
        [InlineData("שלום abc 123 עולם")]
        [InlineData("a-b c")]
        [InlineData("(שלום)")]
        [InlineData("")]
        [InlineData("שלום עולם")]
        [InlineData("זכית ב 50 נקודות!!!")]
        [InlineData("abc שלום, def.")]
        public void CompleteReverseIsItsOwnInverse(string s)
        {
            Assert.Equal(s, ReverseStr.CompleteReverse(ReverseStr.CompleteReverse(s)));
        }

        [Fact]
        public void CompleteReverseKeepsNumbersAndLatinNamesInReadingOrder()
        {
            Assert.Equal("םלוע abc 123 םולש", "שלום abc 123 עולם".CompleteReverse());
            Assert.Equal("!תודוקנ 50 ב", ReverseStr.CompleteReverse("ב 50 נקודות!"));
            Assert.Equal("050-1234567", ReverseStr.CompleteReverse("050-1234567"));
            Assert.Equal("cba", Utils.ReverseString("abc"));
        }

        [Fact]
        public void WidthFormBreaksLinesAtSpaces()
        {
            Assert.Equal("בר םולש\nםלוכל", ReverseStr.CompleteReverse("שלום רב לכולם", 7));
            Assert.Equal("verylongword\nab", ReverseStr.CompleteReverse("verylongword ab", 4));
        }

        [Fact]
        public void RtlKeepsHebrewAndTurnsLtrRuns()
        {
            Assert.Null(ReverseStr.RTL(null));
            Assert.Equal("שלום עולם", "שלום עולם".RTL());
            Assert.Equal("שלום 321 cba עולם", "שלום abc 123 עולם".RTL());
        }

        [Fact]
        public void SplitLinkAndReverseFindsTheWwwLink()
        {
            string link;
            Assert.Equal("םויה www.site.co.il ב ורקב", ReverseStr.SplitLinkAndReverse("בקרו ב www.site.co.il היום", 40, out link));
            Assert.Equal("www.site.co.il", link);
            ReverseStr.SplitLinkAndReverse("אין קישור", 40, out link);
            Assert.Equal(string.Empty, link);
        }
    }
}
