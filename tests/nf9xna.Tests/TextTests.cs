/* dravonix: the string table with its tokens, and wrapString's line breaks. */
using dravonix;
using Xunit;

namespace nf9xna.Tests
{
    public class TextTests
    {
        public TextTests()
        {
            SDKUtils.loadStringTable("strings.txt");
            SDKUtils.setFont(SDKFont.load("font1.txt")); // FONT_SMALL_WHITE, 8 px cells
        }

        private static short[] wrap(string text, int lineWidth)
        {
            SDKStringIM str = new SDKStringIM(text);
            short[] offsets = new short[0];
            SDKUtils.wrapString(ref str, ref offsets, lineWidth, 124);
            return offsets;
        }

        [Fact]
        public void FillsAValueIntoTheTokenOfAStringFetchedById()
        {
            SDKStringIM pattern = null;
            SDKUtils.getString(354, ref pattern); // STRING_CURRENCY, the money pattern

            SDKStringIM money = pattern.replaceFirst(new SDKStringIM("1500"));

            Assert.Equal("STRING_CURRENCY 1500", money.toString());
        }

        [Fact]
        public void WrapsAtSpacesWithinTheWidthAndAtTheLineBreakMark()
        {
            // 10 cells of 8 px fit in 80 px: "aaaa bbbb" | "cccc" | "dd" | "eeeeeeeeee" | "ee"
            short[] offsets = wrap("aaaa bbbb cccc|dd eeeeeeeeeeee", 80);

            Assert.Equal(new short[] { 5, 0, 10, 15, 18, 28 }, offsets[..6]);
        }

        [Fact]
        public void AnEmptyStringHasNoLines()
        {
            Assert.Equal(0, wrap("", 80)[0]);
        }
    }
}
