// Stand-in for Xamarin.Essentials: Connectivity and Geolocation, set by the stand-in phone (network on|off, gps LAT LON).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // Hook for the phone: the network changes; listeners hear of it when it really changed.
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (access == NetworkAccess)
            {
                return;
            }
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }

    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5,
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool IsFromMockProvider { get; set; }
    }

    public static class Geolocation
    {
        static Location position;

        // Hook for the phone: the GPS position from now on.
        public static void SetLocation(double latitude, double longitude)
        {
            position = new Location(latitude, longitude);
        }

        // No fix yet gives null, as on a device.
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            Location p = position;
            return Task.FromResult(p == null ? null : new Location(p.Latitude, p.Longitude));
        }
    }
}
