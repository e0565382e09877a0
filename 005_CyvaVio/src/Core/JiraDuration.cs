/*
 * Converts a compact duration text such as "1w 2d 3h" into a TimeSpan. Digits build a running
 * number, and each unit letter multiplies that number by its length in seconds and adds it to the
 * total. Whitespace is skipped. Any other character, or digits left without a unit at the end,
 * throws a FormatException.
 */
using System;

namespace CyvaVio.Core
{
    public static class JiraDuration
    {
        public static TimeSpan Parse(string s)
        {
            long ret = 0;
            long number = 0;
            int len = s.Length;

            for (int i = 0; i < len; ++i)
            {
                char c = s[i];

                if (Char.IsDigit(c))
                {
                    // Whitespace is skipped without resetting the number, so "1 0m" reads as 10
                    // minutes.
                    number = number * 10 + (int)Char.GetNumericValue(c);
                }
                else if (!Char.IsWhiteSpace(c))
                {
                    long factor;

                    switch (c)
                    {
                        case 'w': factor = 604800; break;    // 1 week
                        case 'd': factor = 86400; break;     // 1 day
                        case 'h': factor = 3600; break;      // 1 hour
                        case 'm': factor = 60; break;        // 1 minute
                        case 's': factor = 1; break;         // 1 second
                        default: throw new FormatException(String.Format(
                            "'{0}': Invalid duration character {1} at position {2}. Supported characters are s,m,h,d, and w",
                            s, c, i));
                    }

                    // Example "1h30m": '1' gives number 1, 'h' adds 3600, then "30" with 'm' adds
                    // 1800, for 5400 seconds. A unit letter with no digits before it adds 0.
                    ret += number * factor;
                    number = 0;
                }
            }

            // Trailing digits such as the "5" in "1h5" have no unit, so they are rejected rather
            // than ignored.
            if (number != 0)
            {
                throw new FormatException(String.Format(
                    "'{0}': missing duration specifier in the end of the string. Supported characters are s,m,h,d, and w",
                    s));
            }

            return TimeSpan.FromSeconds(ret);
        }
    }
}
