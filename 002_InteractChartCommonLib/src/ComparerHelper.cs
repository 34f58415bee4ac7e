using System;

namespace InteractChartCommonLib
{
    /// <summary>
    /// this class will provide helper functions for comparison of two objects
    /// </summary>
    public static class ComparerHelper
    {
        /// <summary>
        /// Null for either argument throws from GetType. Returns the sign of the comparison, and 0
        /// when neither the numeric nor the text rule applies.
        /// </summary>
        public static int PairComparison(object aObj, object bObj)
        {
            // both of them have to be the same type
            if (aObj.GetType() != bObj.GetType())
                throw new ArgumentException("two different objects are not comparable");

            // try to convert the object into double for comparison
            double doubleA, doubleB;
            // Numbers win over text, so two strings that both parse as numbers compare by value:
            // "10" sorts after "9".
            if (TryConvertToDouble(aObj, out doubleA) && TryConvertToDouble(bObj, out doubleB))
                return doubleA.CompareTo(doubleB);

            // try to compare them as string
            if(aObj is String)
                return ((string)aObj).CompareTo(bObj as string);

            // Same-type values that are neither numeric nor string are treated as equal, which
            // keeps their relative order to the sort.
            return 0;
        }

        // this function will try to convert an object to a double
        // using the same rules as the IConvertible interface
        public static bool TryConvertToDouble(object value, out double doubleValue)
        {
            doubleValue = 0;
            try
            {
                // Char, Boolean and DateTime are left out even though they convert, so they never
                // count as numbers.
                if (value != null
                    && (value is Double
                    || value is Int32
                    || value is Byte
                    || value is Int16
                    || value is Decimal
                    || value is Single
                    || value is Int64
                    || value is UInt32
                    || value is SByte
                    || value is UInt16
                    || value is UInt64
                    || value is String))
                {
                    // A string that does not parse lands in the FormatException catch and returns
                    // false.
                    doubleValue = ToDouble(value);
                    return true;
                }
            }
            catch (FormatException) { }
            catch (InvalidCastException) { }
            return false;
        }

        public static double ToDouble(object value)
        {
            // Invariant culture makes "1.5" parse the same on every locale.
            return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
