using System;
using System.Threading.Tasks;
using Android.Locations;

namespace Veltelio.NextOfKin.Droid
{
    /// <summary>
    /// Listens to one location provider (GPS or network) and keeps its last fix.
    /// </summary>
    public class LocationListener : Java.Lang.Object, ILocationListener
    {
        /// <summary>
        /// Metres of accuracy a fix loses per second of age.
        /// </summary>
        private const double AccuracyLossPerSecond = 1.0;

        private readonly LocationManager _locationManager;
        private readonly string _provider;
        private bool _isRequested;

        public LocationListener(LocationManager locationManager, string provider)
        {
            _locationManager = locationManager;
            _provider = provider;
        }

        public event Action LocationChanged;

        public Location LastLocation { get; private set; }

        /// <summary>
        /// The fix's accuracy in metres grown by its age, e.g. 10 m taken 30 s ago gives 40; a lower
        /// value is a better fix, and no fix gives double.MaxValue.
        /// </summary>
        public double TimeAdjustedAccuracy
        {
            get
            {
                var location = LastLocation;
                if (location == null)
                {
                    return double.MaxValue;
                }
                var ageInSeconds = Math.Max(0, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - location.Time) / 1000.0;
                return location.Accuracy + ageInSeconds * AccuracyLossPerSecond;
            }
        }

        /// <summary>
        /// Requests updates on the main thread, whose looper delivers them; the last known fix
        /// counts until the first one comes.
        /// </summary>
        public Task StartPositionUpdateAsync()
        {
            return Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
            {
                if (_isRequested)
                {
                    return;
                }
                _isRequested = true;
                LastLocation ??= _locationManager.GetLastKnownLocation(_provider);
                _locationManager.RequestLocationUpdates(_provider, 1000, 0, this);
            });
        }

        public void StopPositionUpdate()
        {
            _isRequested = false;
            _locationManager.RemoveUpdates(this);
        }

        public void OnLocationChanged(Location location)
        {
            LastLocation = location;
            LocationChanged?.Invoke();
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopPositionUpdate();
            }
            base.Dispose(disposing);
        }
    }
}
