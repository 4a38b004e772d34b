/*
 * Checks the ReverseStr text helpers that put Hebrew into visual order: full reversal,
 * width-limited line breaking, right-to-left reordering and link extraction.
 */
using Xunit;

namespace Tests
{
    public class TextRulesTests
    {
        [Fact]
        public void CompleteReverseTurnsHebrewKeepsLatinAndDigitRunsAndIsItsOwnInverse()
        {
            // Hebrew letters and the word order are reversed while Latin and digit runs keep their
            // inner order, and applying it twice returns the input.
            Assert.Equal("םלוע abc 123 םולש", "שלום abc 123 עולם".CompleteReverse());
            Assert.Equal("שלום abc 123 עולם", ReverseStr.CompleteReverse("םלוע abc 123 םולש"));
        }

        [Fact]
        public void WidthFormBreaksLinesAtSpacesAndKeepsALongerWordWhole()
        {
            // With width 7 the reversed text breaks at a space, and a word longer than the width
            // stays whole on its own line.
            Assert.Equal("בר םולש\nverylongword", ReverseStr.CompleteReverse("שלום רב verylongword", 7));
        }

        [Fact]
        public void RtlKeepsHebrewAndTurnsLtrRuns()
        {
            Assert.Null(ReverseStr.RTL(null));
            // RTL keeps Hebrew as written and reverses left-to-right runs in place, so abc becomes
            // cba; null passes through unchanged.
            Assert.Equal("שלום 321 cba עולם", "שלום abc 123 עולם".RTL());
        }

        [Fact]
        public void SplitLinkAndReverseFindsTheWwwLink()
        {
            string link;
            // The www link stays unreversed in the output and is also returned through the out
            // parameter; when there is no link, that out value is empty.
            Assert.Equal("םויה www.site.co.il ב ורקב", ReverseStr.SplitLinkAndReverse("בקרו ב www.site.co.il היום", 40, out link));
            Assert.Equal("www.site.co.il", link);
            ReverseStr.SplitLinkAndReverse("אין קישור", 40, out link);
            Assert.Equal(string.Empty, link);
        }
    }
}
