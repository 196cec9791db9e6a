using System;
using System.Text;

namespace PelroBex.Util
{
    /// <summary>
    /// Contains helper mathematical solutions.
    /// </summary>
    public class MathHelper
    {
        /// <summary>
        /// Possible digits of all bases between base 2 and base 36.
        /// </summary>
        protected const string Bases = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Possible digits of the Foxpro base-38 numbering system.
        /// </summary>
        public const string FoxBases = "/0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_";
        /// <summary>
        /// Possible digits of the Excel base-86 numbering system.
        /// </summary>
        public const string ExcelBases = " 0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ/!\"£$%^&*()_+-={}[];'#~@:,.<>?\\|`¬";

        /// <summary>
        /// Converts numbers between bases.
        /// </summary>
        /// <param name="convert">Base 10 integer to convert to the new base.</param>
        /// <param name="convBase">The destination base.</param>
        /// <returns>The number in the destination base.</returns>
        public static string BaseDecToBaseN(long convert, byte convBase)
        {
            // The check keeps the Substring below within the 36-character digit table.
            if (convBase < 2 || convBase > Bases.Length)
                throw new IndexOutOfRangeException("Can't convert bases outside 2 to " + Bases.Length + ".");
            // Base N uses the first N characters of the table, so base 16 uses 0-9 and A-F.
            return BaseDecToBaseN(convert, Bases.Substring(0, convBase));
        }

        /// <summary>
        /// Converts numbers between bases.
        /// </summary>
        /// <param name="convert">Base 10 integer to convert to the new base.</param>
        /// <param name="convSet">Possible digits in the destination base.</param>
        /// <returns>The number in the destination base.</returns>
        public static string BaseDecToBaseN(long convert, string convSet)
        {
            StringBuilder output = new StringBuilder();
            // Zero or a negative input skips the loop and returns an empty string.
            while (convert > 0) {
                // The index is convert modulo the base, e.g. 255 in base 16 gives 255 - 16*15 =
                // 15, which is "F".
                output.Insert(0, convSet.Substring((int)(convert - convSet.Length * (convert / convSet.Length)), 1));
                convert /= convSet.Length;
            }
            return output.ToString();
        }

        /// <summary>
        /// Converts numbers between bases.
        /// </summary>
        /// <param name="convert">Array of base 10 integers to convert to the new base.</param>
        /// <param name="convBase">The destination base.</param>
        /// <returns>The numbers in the destination base.</returns>
        public static string[] BaseDecToBaseNs(long[] convert, byte convBase)
        {
            return BaseDecToBaseNs(convert, Bases.Substring(0, convBase));
        }

        /// <summary>
        /// Converts numbers between bases.
        /// </summary>
        /// <param name="convert">Array of base 10 integers to convert to the new base.</param>
        /// <param name="convSet">Possible digits in the destination base.</param>
        /// <returns>The numbers in the destination base.</returns>
        public static string[] BaseDecToBaseNs(long[] convert, string convSet)
        {
            string[] output = new String[convert.Length];
            // Results keep the input order, one string per input value.
            for (int i = 0; i < convert.Length; i++)
                output[i] = BaseDecToBaseN(convert[i], convSet);
            return output;
        }

        /// <summary>
        /// Converts numbers between bases.
        /// </summary>
        /// <param name="convert">Base N integer to convert to the new base.</param>
        /// <param name="convBase">The source base.</param>
        /// <returns>The base 10 integer.</returns>
        public static long BaseNToBaseDec(string convert, byte convBase)
        {
            if (convBase < 2 || convBase > Bases.Length)
                throw new IndexOutOfRangeException("Can't convert bases outside 2 to " + Bases.Length + ".");
            return BaseNToBaseDec(convert, Bases.Substring(0, convBase));
        }

        /// <summary>
        /// Converts numbers between bases.
        /// </summary>
        /// <param name="convert">Base N integer to convert to the new base.</param>
        /// <param name="convSet">Possible digits in the source base.</param>
        /// <returns>The base 10 integer.</returns>
        public static long BaseNToBaseDec(string convert, string convSet)
        {
            long output = 0;
            int pos = 0;
            while (pos < convert.Length)
                output = (output * convSet.Length) + convSet.IndexOf(convert.Substring(pos++, 1));
            return output;
        }

        /// <summary>
        /// Determines if a number is odd or even.
        /// </summary>
        /// <param name="i">The number to check.</param>
        /// <returns>True if the number is even, false otherwise.</returns>
        public static bool IsEven(int i)
        {
            // A negative odd number leaves -1 rather than 1, so comparing with zero keeps
            // negatives correct.
            return i % 2 == 0;
        }
    }
}
