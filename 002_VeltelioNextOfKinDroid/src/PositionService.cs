/*
 * Provides the device position from two LocationListener instances, one on the GPS provider and
 * one on the network provider. Both are created in the constructor, and only when coarse and fine
 * location permission are granted. Position uses the location of whichever listener reports the
 * lower TimeAdjustedAccuracy, and either listener's LocationChanged raises PositionChanged.
 * StartPositionUpdateAsync and StopPositionUpdate pass through to the listeners. Without
 * permission both listeners stay null, so Position stays null and the start call does nothing.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using AndroidX.Core.Content;

namespace Veltelio.NextOfKin.Droid
{
    public class PositionService : IPositionService
    {
        #region Constructors/Destructors

        public PositionService()
        {
            _locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            InitializeListeners();
        }

        #endregion

        #region Properties

        private Location LastLocation
        {
            get
            {
                Location location = null;
                // Both listeners must exist. Since InitializeListeners creates both or neither,
                // this is null exactly when permission was missing at construction.
                if (_gps != null && _network != null)
                {
                    // Ties go to the network listener, because with equal values the comparison is
                    // false.
                    location = _gps.TimeAdjustedAccuracy < _network.TimeAdjustedAccuracy ? _gps.LastLocation : _network.LastLocation;
                }
                return location;
            }
        }

        #endregion

        #region Fields

        private LocationManager _locationManager;
        private LocationListener _gps;
        private LocationListener _network;

        #endregion

        #region Implementation of IPositionService

        /// <summary>
        /// Gets the current position
        /// </summary>
        public Position Position
        {
            get
            {
                Position position = null;
                var location = LastLocation;
                if (location != null)
                {
                    position = new Position { Accuracy = location.Accuracy, Latitude = location.Latitude, Longitude = location.Longitude };
                }
                return position;
            }
        }


        /// <summary>
        /// Raised when position has been changed
        /// </summary>
        public event EventHandler PositionChanged;

        /// <summary>
        /// Initialize the location listeners
        /// </summary>
        private void InitializeListeners()
        {
            // Permission is checked once, at construction; granting it later does not create the
            // listeners for this instance.
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.AccessCoarseLocation) != Permission.Granted
                || AndroidX.Core.Content.ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                return;
            }

            _gps = new LocationListener(_locationManager, LocationManager.GpsProvider);
            _gps.LocationChanged += OnLocationsUpdated;
            _network = new LocationListener(_locationManager, LocationManager.NetworkProvider);
            _network.LocationChanged += OnLocationsUpdated;
        }

        /// <summary>
        /// Event handler when the location listeners detect a new position
        /// </summary>
        private void OnLocationsUpdated()
        {
            // Carries no location data; the current value is available through Position.
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Release resources used by the position service
        /// </summary>
        public void Dispose()
        {
            _gps?.Dispose();
            _network?.Dispose();
            _locationManager?.Dispose();
        }

        #endregion


        /// <summary>
        /// GPS is started first and awaited before the network listener starts.
        /// </summary>
        public async Task StartPositionUpdateAsync()
        {
            if (_gps != null)
            {
                await _gps.StartPositionUpdateAsync().ConfigureAwait(false);
            }
            if (_network != null)
            {
                await _network.StartPositionUpdateAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Stop polling the position service.
        /// </summary>
        public void StopPositionUpdate()
        {
            // Setting the event to null detaches every subscriber, so handlers must be added again
            // after a later start.
            PositionChanged = null;
            _gps?.StopPositionUpdate();
            _network?.StopPositionUpdate();
        }
    }
}
