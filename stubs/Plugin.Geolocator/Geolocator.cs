// Stands in for Plugin.Geolocator, the device's location service. The device's position is what
// the person at the device gives in RALSALIO_DEVICE_POSITION ("lat,lon"); empty or unset means the
// device has no fix: its location is off.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(string message) : base(message)
        {
        }
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        /// <summary>Throws GeolocationException when the device has no fix.</summary>
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null);

        /// <summary>Null when the device has no fix.</summary>
        Task<Position> GetLastKnownLocationAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static bool IsSupported => true;

        public static IGeolocator Current { get; } = new DeviceGeolocator();

        class DeviceGeolocator : IGeolocator
        {
            public bool IsGeolocationAvailable => true;

            public bool IsGeolocationEnabled => Fix() != null;

            static Position Fix()
            {
                var text = Environment.GetEnvironmentVariable("RALSALIO_DEVICE_POSITION");
                if (string.IsNullOrWhiteSpace(text))
                    return null;
                var parts = text.Split(',');
                return new Position
                {
                    Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                    Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture)
                };
            }

            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null)
            {
                var fix = Fix();
                return fix != null ? Task.FromResult(fix) : Task.FromException<Position>(new GeolocationException("Unable to get a location fix."));
            }

            public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Fix());
        }
    }
}
