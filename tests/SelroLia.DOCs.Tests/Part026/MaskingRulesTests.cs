/*
 * Checks Randomizers' masking of texts and integers. A masked value differs from its input but
 * keeps its length, digit and letter-case pattern, punctuation and sign. A text is cut to the
 * column length, and with the unique flag set, repeated calls give distinct values.
 */
using System;
using System.Linq;
using SqlServerObfuscators.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part026
{
    // The obfuscator's masking rules (027's Randomizers).
    public class MaskingRulesTests
    {
        [Theory]
        [InlineData("Administrator")]
        [InlineData("Иванов И. И., к. 12-05")]
        [InlineData("A1")]
        public void ATextKeepsItsShapeAndDiffers(string text)
        {
            // The unique flag is off, and the length 255 exceeds every sample, so nothing is cut.
            var masked = Randomizers.ObfuscateString(text, false, 255);

            Assert.NotEqual(text, masked);
            Assert.Equal(text.Length, masked.Length);
            for (int i = 0; i < text.Length; i++)
            {
                Assert.Equal(char.IsDigit(text[i]), char.IsDigit(masked[i]));
                Assert.Equal(char.IsUpper(text[i]), char.IsUpper(masked[i]));
                // Letters and digits both map to a space, so only the other characters must match
                // exactly: in "к. 12-05" the dot, spaces and hyphen stay in place.
                Assert.Equal(char.IsLetterOrDigit(text[i]) ? ' ' : text[i], char.IsLetterOrDigit(masked[i]) ? ' ' : masked[i]);
            }
        }

        [Fact]
        public void ATextLongerThanTheColumnIsCutAndNothingMaskableStays()
        {
            Assert.Equal(4, Randomizers.ObfuscateString("abcdefgh", false, 4).Length);
            // A text with no letter or digit comes back unchanged, and null stays null.
            Assert.Equal(" - ", Randomizers.ObfuscateString(" - ", false, 10));
            Assert.Null(Randomizers.ObfuscateString(null, false, 10));
        }

        [Theory]
        [InlineData(7)]
        [InlineData(-4321)]
        [InlineData(1000000)]
        public void ANumberKeepsItsDigitsAndSignAndDiffers(int value)
        {
            var masked = Randomizers.RandomInt(value, false).Value;

            Assert.NotEqual(value, masked);
            Assert.Equal(Math.Sign(value), Math.Sign(masked));
            // Digits are counted on the absolute value taken as long, which cannot overflow; for
            // example, -4321 must become another negative four-digit number.
            Assert.Equal(Math.Abs((long)value).ToString().Length, Math.Abs((long)masked).ToString().Length);
        }

        [Fact]
        public void UniqueValuesStayUnique()
        {
            var numbers = Enumerable.Range(1, 9).Select(i => Randomizers.RandomInt(i, true).Value).ToList();
            // Thirty calls on the same text "a" must all give different results.
            var texts = Enumerable.Range(0, 30).Select(i => Randomizers.ObfuscateString("a", true, 3)).ToList();

            Assert.Equal(numbers.Count, numbers.Distinct().Count());
            Assert.Equal(texts.Count, texts.Distinct().Count());
        }
    }
}
