using System.Globalization;

namespace QUADARIO.SystemTest.Core.Utils
{
    public static class Format
    {
        /// <summary>
        /// Divides the value by the divisor until it is below it or the units run out, e.g.
        /// ("2147483648", "bytes,KB,MB,GB", 1024, 1) gives "2.0 GB".
        /// </summary>
        public static string FormatNumeric(string value, string units, int divisor, int decimals)
        {
            var number = decimal.Parse(value, CultureInfo.InvariantCulture);
            var unitList = units.Split(',');
            var unit = 0;
            while (number >= divisor && unit < unitList.Length - 1)
            {
                number /= divisor;
                unit++;
            }
            return number.ToString("F" + decimals, CultureInfo.InvariantCulture) + " " + unitList[unit];
        }
    }
}
