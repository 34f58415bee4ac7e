/*
 * Checks, with the strings the reader gives, the comparison rules of ComparerHelper and Pair: text
 * that parses as a number orders by value, other text orders as text, values of different types
 * are rejected, and a list of pairs sorts by First and then by Second.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using InteractChartCommonLib;
using Xunit;

namespace XLSXparsingLib.Tests
{
    /// <summary>
    /// The comparison rules the chart's pairs rest on, fed with the strings the reader gives.
    /// </summary>
    public class ComparerHelperTests
    {
        [Fact]
        public void NumericStringsCompareByValueAndOtherStringsAsText()
        {
            // As text "10" would sort before "9", so a result above zero shows both were compared
            // as the numbers 10 and 9.
            Assert.True(ComparerHelper.PairComparison("10", "9") > 0);
            Assert.True(ComparerHelper.PairComparison("alpha", "beta") < 0);
            // Two different booleans are expected to compare as equal, giving 0.
            Assert.Equal(0, ComparerHelper.PairComparison(true, false));
        }

        [Fact]
        public void ValuesOfDifferentTypesAreNotComparable()
        {
            // "1" parses as a number, yet with the double 1 it still counts as a different type
            // and throws.
            Assert.Throws<ArgumentException>(() => ComparerHelper.PairComparison("1", 1d));
        }

        [Fact]
        public void TextThatIsNoNumberDoesNotConvert()
        {
            double value;
            Assert.True(ComparerHelper.TryConvertToDouble("4.5", out value));
            Assert.Equal(4.5, value);
            // A failed conversion returns false rather than throwing, for text and for null alike.
            Assert.False(ComparerHelper.TryConvertToDouble("gap", out value));
            Assert.False(ComparerHelper.TryConvertToDouble(null, out value));
        }

        [Fact]
        public void PairsSortByFirstThenBySecond()
        {
            List<Pair> pairs = new List<Pair>
            {
                new Pair { First = 2d, Second = "10" },
                new Pair { First = 1d, Second = "5" },
                new Pair { First = 2d, Second = "9" }
            };

            // The two pairs with First 2 are ordered by Second, and "9" comes before "10" by
            // value, which gives "5", "9", "10".
            pairs.Sort();

            Assert.Equal(new object[] { "5", "9", "10" }, pairs.Select(pair => pair.Second));
            // First decides before Second: 1 against 2 gives a result below zero even though
            // Second "9" is above "5".
            Assert.True(((IComparable)new Pair { First = 1d, Second = "9" }).CompareTo(new Pair { First = 2d, Second = "5" }) < 0);
            Assert.True(((IComparable)new Pair { First = "1", Second = 0d }).CompareTo(new Pair { First = "2", Second = 0d }) < 0);
        }

        [Fact]
        public void PairIsNotComparableWithOtherObjects()
        {
            // Any object that is not a Pair is expected to throw.
            Assert.Throws<ArgumentException>(() => ((IComparable)new Pair { First = 1d, Second = 1d }).CompareTo("pair"));
        }
    }
}
