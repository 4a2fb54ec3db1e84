/*
 * Checks how Morfology turns numbers into Russian words and how it picks the noun form for a
 * count. Whole sums cover zero, the feminine form for two thousand and billions. A fraction is
 * written as wholes plus tenths or hundredths only when the flag is true and the fraction is
 * non-zero; otherwise only the whole part is written.
 */
using OBBELOR.Libs.Text;
using Xunit;

namespace Back.Tests.Libs
{
    public class MorfologyTests
    {
        [Theory]
        [InlineData(0L, "ноль")]
        [InlineData(21L, "двадцать один")]
        [InlineData(2000L, "две тысячи")]
        [InlineData(111215L, "сто одиннадцать тысяч двести пятнадцать")]
        [InlineData(1234567L, "один миллион двести тридцать четыре тысячи пятьсот шестьдесят семь")]
        [InlineData(3000000001L, "три миллиарда один")]
        public void SumsInWords(long sum, string words)
        {
            Assert.Equal(words, Morfology.ConvertNumericToText(sum));
        }

        [Fact]
        public void FractionsAreWrittenAsWholesAndParts()
        {
            Assert.Equal("ноль целых пять десятых", Morfology.ConvertNumericToText(0.5, true));
            Assert.Equal("одна целая двадцать одна сотая", Morfology.ConvertNumericToText(1.21m, true));
            // With the flag false, the .75 is dropped rather than rounded, leaving one hundred
            // fifty.
            Assert.Equal("сто пятьдесят", Morfology.ConvertNumericToText(150.75, false));
            Assert.Equal("сто пятьдесят", Morfology.ConvertNumericToText(150.0, true));
        }

        [Theory]
        [InlineData(1, "копейка")]
        [InlineData(3, "копейки")]
        [InlineData(5, "копеек")]
        [InlineData(11, "копеек")]
        [InlineData(22, "копейки")]
        [InlineData(0, "копеек")]
        public void KopecksTakeTheWordFormOfTheNumber(int kopecks, string word)
        {
            // The stem takes one of three endings: 1 takes the first, 3 and 22 the second, and 0,
            // 5 and 11 the third.
            Assert.Equal(word, Morfology.GetNumericWordForm("копе", "йка", "йки", "ек", kopecks));
        }
    }
}
