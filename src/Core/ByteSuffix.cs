using System;

namespace launcher.Core
{
    public static class ByteSuffix
    {
        public enum SizeUnits
        {
            Byte, KB, MB, GB, TB
        }

        /// <summary>
        /// The value in bytes as a number of the given unit, to two decimals: 1572864 in MB is
        /// "1.50". A long converts to double, so this serves both.
        /// </summary>
        public static string ToSize(double value, SizeUnits unit)
        {
            return (value / Math.Pow(1024, (int) unit)).ToString("0.00");
        }
    }
}
