/*
 * Checks the string extension methods, the numeric and DBNull tests, and the display formatting of
 * amounts, balance changes, days and months against fixed inputs, with no data file involved.
 */
using System;
using sellenor.data;
using sellenor.Utilities;
using Xunit;

namespace sellenor.Tests
{
    public class HelperTests
    {
        [Fact]
        public void StringAndNumberHelpers()
        {
            Assert.Equal("ab", "a\r\nb".RemoveLineBreaks());
            Assert.Equal("a b c", "a\r\nb\nc".ReplaceLineBreaks(" "));
            Assert.Equal("sa'j", "\"sa'j\"".RemoveQuotationMarks());
            Assert.Equal("'a'", "\"a\"".ReplaceQuotationMarks("'"));

            Assert.True(CommonTool.IsNumeric("1,5"));
            Assert.False(CommonTool.IsNumeric("A1"));
            Assert.False(CommonTool.IsNumeric(null));
            // CommonHelpers.IsNumeric takes an object and accepts surrounding spaces and
            // parentheses, but DBNull counts as not numeric.
            Assert.True(CommonHelpers.IsNumeric(" (12.5) "));
            Assert.False(CommonHelpers.IsNumeric(DBNull.Value));
            Assert.True(CommonTool.IsDbNull(DBNull.Value));
            Assert.False(CommonTool.IsDbNull(null));
            Assert.Equal(7, CommonTool.GetHigestNumber(7, 3));
        }

        [Fact]
        public void PresentationOfAmountsChangesAndDays()
        {
            // The trailing -1 turns 1234 into -1 234, with a non-breaking space as the thousands
            // separator. Balance changes get an explicit plus sign.
            Assert.Equal("-1\u00A0234", UserUtility.GetPresentationStringValue("amount", 1234.0, 2025, -1));
            Assert.Equal("+50", UserUtility.GetPresentationStringValue("balancechange", 50L, 2025));
            Assert.Equal("-50", UserUtility.GetPresentationStringValue("balancechange", -50L, 2025));
            // Day 366 of leap year 2024 is 2024-12-31.
            Assert.Equal("2024-12-31", UserUtility.GetPresentationStringValue("dayofyear", 366L, 2024));
            Assert.Equal("", UserUtility.GetPresentationStringValue("name", DBNull.Value, 2025));
            // Day 60 of 2025, which is not a leap year, falls on 1 March, hence "mars".
            Assert.Equal("mars", CalenderUtility.GetMonthFromDayInYear(2025, 60, false));
        }
    }
}
