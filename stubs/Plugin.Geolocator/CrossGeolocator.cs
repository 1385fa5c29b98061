// Replaces the Xam.Plugin.Geolocator package (not served here): a device stand-in for the phone's
// GPS. The position is the setting HNOTE_POSITION, "latitude,longitude" in the invariant culture.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        /// <summary>
        /// Desired accuracy in metres.
        /// </summary>
        double DesiredAccuracy { get; set; }

        bool IsGeolocationEnabled { get; }

        Task<Position> GetPositionAsync(int timeoutMilliseconds);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new SettingGeolocator();

        /// <summary>
        /// Reads HNOTE_POSITION at each call.
        /// </summary>
        class SettingGeolocator : IGeolocator
        {
            public double DesiredAccuracy { get; set; } = 100;

            public bool IsGeolocationEnabled
            {
                get { return Read() != null; }
            }

            /// <summary>
            /// The timeout is ignored and DesiredAccuracy has no effect: the answer comes at once
            /// from HNOTE_POSITION or fails at once, whereas the plugin waits up to the timeout for
            /// a fix.
            /// </summary>
            public Task<Position> GetPositionAsync(int timeoutMilliseconds)
            {
                var position = Read() ?? throw new InvalidOperationException("No position: HNOTE_POSITION is not \"latitude,longitude\".");
                return Task.FromResult(position);
            }

            static Position Read()
            {
                string[] parts = (Environment.GetEnvironmentVariable("HNOTE_POSITION") ?? "").Split(',');
                if (parts.Length == 2
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude)
                    && Math.Abs(latitude) <= 90 && Math.Abs(longitude) <= 180)
                {
                    return new Position { Latitude = latitude, Longitude = longitude };
                }

                return null;
            }
        }
    }
}
