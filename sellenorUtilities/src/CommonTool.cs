/*
 * Three static checks shared by other code: whether a value is numeric text, whether it is a
 * database null, and which of two longs is larger.
 */
using System;
using System.Windows.Forms;

namespace sellenor.Utilities
{
    public abstract class CommonTool
    {
        /// <summary>
        /// The value is formatted and parsed with the invariant culture and NumberStyles.Any. So
        /// "1,234.5" counts as numeric whatever the machine's culture, "abc" does not, and null
        /// gives false.
        /// </summary>
        public static bool IsNumeric(object expression)
        {
            if (expression == null) return false;
            
            double testDouble;
            return Double.TryParse(Convert.ToString(expression,
            System.Globalization.CultureInfo.InvariantCulture),
            System.Globalization.NumberStyles.Any,
            System.Globalization.NumberFormatInfo.InvariantInfo,
            out testDouble);
        }
        /// <summary>
        /// A null argument makes Equals throw, and the catch reports that as false. Only
        /// DBNull.Value returns true.
        /// </summary>
        public static bool IsDbNull(Object pExpression)
        {
            try
            {
                if (pExpression.Equals(DBNull.Value))
                {
                    return true;
                }
                return false;
            }
            catch(NullReferenceException)
            {
                return false;
            }
        }
      
        /// <summary>
        /// On equal inputs this returns pValue1, which holds the same value.
        /// </summary>
        public static Int64 GetHigestNumber(Int64 pValue1, Int64 pValue2)
        {
            return pValue2 > pValue1 ? pValue2 : pValue1;
        }
    }
}
