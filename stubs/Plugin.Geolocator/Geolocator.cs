// Stand-in for the Plugin.Geolocator GPS device plug-in: a device with no fix of its own. It
// answers with the position it was last given (Report), times out while it has none (at first,
// or after LoseFix), and passes on errors (ReportError).
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized,
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error) { Error = error; }
        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;
        bool IsListening { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public class GeolocatorDevice : IGeolocator
    {
        Position _last;

        public event EventHandler<PositionEventArgs> PositionChanged;
        public event EventHandler<PositionErrorEventArgs> PositionError;
        public bool IsListening { get; private set; }

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null) =>
            _last == null ? Task.FromException<Position>(new TaskCanceledException("No position within the timeout")) : Task.FromResult(_last);

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance)
        {
            IsListening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        /// <summary>The device gets a fix; listeners hear of it while listening.</summary>
        public void Report(double latitude, double longitude)
        {
            _last = new Position { Latitude = latitude, Longitude = longitude, Timestamp = DateTimeOffset.Now };
            if (IsListening)
                PositionChanged?.Invoke(this, new PositionEventArgs(_last));
        }

        /// <summary>The device loses its fix; a position request then times out.</summary>
        public void LoseFix() => _last = null;

        public void ReportError(GeolocationError error)
        {
            if (IsListening)
                PositionError?.Invoke(this, new PositionErrorEventArgs(error));
        }
    }

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorDevice();
    }
}
