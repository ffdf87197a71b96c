using System;
using System.Globalization;

namespace sellenor.data
{
    /// <summary>
    /// Provides helper methods of common tasks that are useful for most systems
    /// regardless whether they are web systems or something else.
    /// </summary>
    public abstract class CommonHelpers
    {
        /// <summary>
        /// Returns TRUE, when the passed object is a number.
        /// </summary>
        /// <param name="expression">Any popssible typed value as <see cref="object"/>.</param>
        /// <returns>TRUE, when the passed object is a number.</returns>
        public static bool IsNumeric(object expression)
        {
            // If expression is null, return False.
            if (expression == null)
                return false;
            // Only the success flag is returned; the parsed value is discarded.
            double testDouble;
            // Both conversion and parsing use the invariant culture, so "1,234.5" counts as
            // numeric on every machine. NumberStyles.Any also accepts currency symbols, exponents,
            // parentheses and surrounding whitespace.
            return double.TryParse(Convert.ToString(expression, CultureInfo.InvariantCulture),
                NumberStyles.Any, NumberFormatInfo.InvariantInfo, out testDouble);
        }
    }
}
