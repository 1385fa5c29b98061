using System;

namespace HNote.Core
{
    /// <summary>
    /// An angle in degrees split into the text parts of the position fields: degrees (two digits
    /// for a latitude, three for a longitude), whole minutes (two digits) and the minutes' decimal
    /// part (four digits). The sign is kept apart in IsNegative.
    /// </summary>
    public class GeoAngle
    {
        // Ten-thousandths of a minute in one degree.
        private const long unitsPerDegree = 60 * 10000;

        public bool IsNegative { get; private set; }

        public string Degrees { get; private set; }

        public string Minutes { get; private set; }

        public string DecimalMinutes { get; private set; }

        /// <summary>
        /// 51.023055 gives "51" "01" "3833"; -3.078333 as a longitude gives "003" "04" "7000" and
        /// IsNegative. The minutes are rounded to four decimals, carrying into the degrees.
        /// </summary>
        public static GeoAngle FromDouble(double value, bool isLatitude)
        {
            long units = (long)Math.Round(Math.Abs(value) * unitsPerDegree);
            long minuteUnits = units % unitsPerDegree;

            return new GeoAngle
            {
                IsNegative = value < 0,
                Degrees = (units / unitsPerDegree).ToString(isLatitude ? "D2" : "D3"),
                Minutes = (minuteUnits / 10000).ToString("D2"),
                DecimalMinutes = (minuteUnits % 10000).ToString("D4")
            };
        }
    }
}
