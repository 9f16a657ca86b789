using System;
using System.Collections.Generic;

namespace evrorio.FileManager
{
    /// <summary>
    /// Compares names the way a file manager lists them: runs of digits compare by their numeric
    /// value, so "a2" sorts before "a10", and the other text compares without regard to case.
    /// </summary>
    public sealed class NaturalStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            var i = 0;
            var j = 0;
            while (i < x.Length && j < y.Length)
            {
                var isDigitX = char.IsDigit(x[i]);
                var isDigitY = char.IsDigit(y[j]);
                // Each side is cut into its next run of digits or of other characters.
                var endX = RunEnd(x, i, isDigitX);
                var endY = RunEnd(y, j, isDigitY);

                int result;
                if (isDigitX && isDigitY)
                {
                    // Numbers of any length: without leading zeros, the longer run is the larger
                    // number, and runs of equal length compare digit by digit.
                    var numberX = x.Substring(i, endX - i).TrimStart('0');
                    var numberY = y.Substring(j, endY - j).TrimStart('0');
                    result = numberX.Length.CompareTo(numberY.Length);
                    if (result == 0) result = string.CompareOrdinal(numberX, numberY);
                }
                else
                {
                    result = string.Compare(x.Substring(i, endX - i), y.Substring(j, endY - j), StringComparison.CurrentCultureIgnoreCase);
                }

                if (result != 0) return result;
                i = endX;
                j = endY;
            }

            // One name is a prefix of the other: the shorter sorts first.
            return (x.Length - i).CompareTo(y.Length - j);
        }

        private static int RunEnd(string s, int start, bool isDigit)
        {
            var end = start;
            while (end < s.Length && char.IsDigit(s[end]) == isDigit) end++;
            return end;
        }
    }
}
