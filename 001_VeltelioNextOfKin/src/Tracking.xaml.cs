/*
 * Shows one monitored device on a page with a map of its latest position and recent route, the
 * phone user's own position, the device's picture, and requests to start tracking or find-me
 * sessions. Start, called when the page appears, launches background loaders and position updates;
 * their callbacks and the button handlers feed RefreshMapAsync, which rebuilds the map's pins and
 * route. Stop, called when the page disappears, halts and disposes those loaders. Work runs off
 * the main thread through ConfigureAwait(false), so every UI change is sent back with
 * BeginInvokeOnMainThread.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackingPage : TabPage, IPage
    {
        /// <summary>
        /// Created only in InitializeMap, so it stays null when tracking is not allowed.
        /// </summary>
        CustomMap MapView;

        private DeviceViewModel _deviceViewModel;
        private DeviceLoader _deviceLoader;
        private DeviceLocationLoader _deviceLocationLoader;
        /// <summary>
        /// The device's latest position; it is replaced only when the model reports a newer
        /// PositionTime, and its time is the cutoff for which route points are drawn.
        /// </summary>
        private CustomPin _devicePin;
        /// <summary>
        /// The phone's own position. It is fetched again only while it is missing or invalid, so a
        /// valid one is kept.
        /// </summary>
        private CustomPin _userPin;

        /// <summary>
        /// Set once the user accepts the low-quality alert; from then on the position quality
        /// button is disabled.
        /// </summary>
        private bool _showLowQualityPosition;
        private bool _showFindMe;

        public TrackingPage(DeviceViewModel deviceViewModel)
        {
            InitializeComponent();

            BindingContext = _deviceViewModel = deviceViewModel;

            Title = _deviceViewModel.Model.Name;

            // Without tracking permission no map is built, and the map type and start tracking
            // controls are hidden.
            if (_deviceViewModel.AllowanceModel.TrackingAllowed)
            {
                InitializeMap();
            }
            else
            {
                MapTypeLayout.IsVisible = StartTrackingLayout.IsVisible = false;
            }

            // With image permission the generic device-type image gives way to the user image;
            // without it the camera controls are hidden.
            if (_deviceViewModel.AllowanceModel.ImageAllowed)
            {
                DeviceTypeImage.IsVisible = false;
            }
            else
            {
                CameraLayout.IsVisible = false;
            }

            // Stays hidden until RefreshMapAsync falls back to the phone's position for lack of
            // route data.
            PositionQualityLayout.IsVisible = false;

            _showFindMe = Enum.IsDefined(typeof(FindMeDevices), _deviceViewModel.Model.DeviceTypeId);

            if (_showFindMe)
            {
                FindMeLayout.IsVisible = true;
                FindMeLayout.IsEnabled = true;
            }
        }

        private void InitializeMap()
        {
            // A missing settings object falls back to the street map.
            var mapType = App.UserSettings?.MapType ?? Xamarin.Forms.Maps.MapType.Street;

            // Both coordinates are needed to center the new map on the device; otherwise the map's
            // default constructor is used.
            if (_deviceViewModel.Model.Latitude != null &&
                _deviceViewModel.Model.Longitude != null)
            {
                var position = new Xamarin.Forms.Maps.Position((double)_deviceViewModel.Model.Latitude, (double)_deviceViewModel.Model.Longitude);

                MapView = new CustomMap(position) { VerticalOptions = LayoutOptions.FillAndExpand, MapType = mapType };
            }
            else
            {
                MapView = new CustomMap() { VerticalOptions = LayoutOptions.FillAndExpand, MapType = mapType };
            }

            MapLayout.Children.Add(MapView);

            MapTypeButton.Text = MapView.GetMapTypeString();
        }

        private void DisplayUserImage(Byte[] bytes)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                DeviceTypeImage.IsVisible = false;

                UserImage.IsVisible = true;
                // FromStream takes a factory, so a fresh MemoryStream over the same array is made
                // each time the image stream is requested.
                UserImage.Source = ImageSource.FromStream(() => new MemoryStream(bytes));

                CameraButton.ImageSource = null;
            });
        }

        /// <summary>
        /// Keeps valid route points timed at or after the current device pin, newest first. For
        /// example, with a pin at 10:00 and points at 09:55, 10:00 and 10:05, the result is [10:05,
        /// 10:00]. With no device pin the filter gives an empty array, not null.
        /// </summary>
        private async Task RefreshMapAsync()
        {
            DeviceLocation[] routePositions = null;

            if (_deviceLocationLoader?.Data != null)
            {
                routePositions = _deviceLocationLoader.Data
                    .Where(x => _devicePin != null && x.Time >= _devicePin.PositionTime && x.IsValid)
                    .OrderByDescending(x => x.Time).ToArray();
            }

            // Route data hides the quality prompt. Without it, the phone's position is fetched
            // only when a device pin exists and no valid user pin is held yet.
            if (routePositions != null && routePositions.Length > 0)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    PositionQualityLayout.IsVisible = false;
                });
            }
            else if (_devicePin != null && (_userPin == null || !_userPin.PositionIsValid))
            {
                var position = await PositionService.GetPositionAsync().ConfigureAwait(false);

                if (position != null)
                {
                    // When the position service gives no accuracy (0), 20.0 is used.
                    _userPin = new CustomPin(new DeviceLocation
                    {
                        DeviceSerialNumber = App.UserSettings.IMEI,
                        Latitude = position.Latitude,
                        Longitude = position.Longitude,
                        Accuracy = position.Accuracy > 0 ? position.Accuracy : 20.0D,
                        Time = DateTime.UtcNow
                    }, AppResources.Person);

                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        PositionQualityLayout.IsVisible = true;

                        PositionQualityButton.IsEnabled = !_showLowQualityPosition;
                    });
                }
            }

            // The device pin is updated after the route filter, so that filter used the previous
            // pin's time.
            var devicePinIsUpdated = false;

            if (_devicePin == null || _devicePin.PositionTime < _deviceViewModel.Model.PositionTime)
            {
                _devicePin = _deviceViewModel.ToCustomPin();

                devicePinIsUpdated = true;
            }

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Measured before clearing, so it is true only on the first fill of the map.
                var mapWasEmpty = !MapView.Pins.Any() && !MapView.Route.Any();

                MapView.Pins.Clear();
                MapView.Route.Clear();

                if (routePositions != null)
                {
                    foreach (var routePosition in routePositions)
                    {
                        // The route point whose time equals the device pin's time gets an empty
                        // label and the others get null.
                        var pin = new CustomPin(routePosition, _devicePin?.PositionTime == routePosition.Time ? string.Empty : null);

                        if (pin.PositionIsValid) MapView.Route.Add(pin);
                    }
                }

                if (_devicePin != null)
                {
                    MapView.Pins.Add(_devicePin);

                    // The view moves only when the device pin was replaced. The second argument is
                    // the accuracy divided by 1000, so 250 gives 0.25.
                    if (devicePinIsUpdated) MapView.MoveToPosition(_devicePin.Pin.Position, _devicePin.Accuracy / 1000);
                }

                if (mapWasEmpty)
                {
                    var positions = new List<CustomPin>(MapView.Route);
                    positions.AddRange(MapView.Pins);

                    // Centering on all points happens only when there are at least two distinct
                    // positions; a single point keeps the view set by MoveToPosition.
                    if (positions.Select(x => x.Pin.Position).Distinct().Count() > 1) MapView.MoveToCenter();
                }

                // The user pin is added after the centering check, so it never decides whether the
                // map re-centers.
                if (_userPin != null) MapView.Pins.Add(_userPin);

                MapView.Refresh();
            });
        }

        /// <summary>
        /// Loads the device picture from the server. A failure is shown to the user, and a null or
        /// empty result leaves the current image as it is.
        /// </summary>
        private async Task RefreshUserImage()
        {
            Byte[] bytes = null;

            try
            {
                using (var api = new ApiService(App.User))
                    bytes = await api.GetImageAsync(_deviceViewModel.Model.SerialNumber).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.DisplayError(ex);
                return;
            }

            if (bytes == null || bytes.Length == 0) return;

            DisplayUserImage(bytes);
        }

        private void OnDevicesUpdated(object sender, EventArgs e)
        {
            // Stores the loader's list in the shared static DeviceLoader.Devices, then swaps in
            // the model with the same serial number; if none matches, the model stays unchanged.
            DeviceLoader.Devices = _deviceLoader.Data;

            var device = DeviceLoader.Devices?.FirstOrDefault(x => x.SerialNumber == _deviceViewModel.Model.SerialNumber);

            if (device != null)
            {
                _deviceViewModel.Model = device;
            }
        }

        /// <summary>
        /// Each new batch of route data redraws the map.
        /// </summary>
        private async void OnRouteUpdated(object sender, EventArgs e)
        {
            await RefreshMapAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Each update of the phone's position redraws the map.
        /// </summary>
        private async void OnPositionChanged(object sender, EventArgs e)
        {
            await RefreshMapAsync().ConfigureAwait(false);
        }

        private async void OnStartTrackingClicked(object sender, EventArgs e)
        {
            // DisplayAlert returns true only for the accept button, here StartTracking.
            if (!await DisplayAlert(string.Empty, AppResources.DoYouWantToStartTrackingSession, AppResources.StartTracking, AppResources.Cancel))
                return;

            try
            {
                using (var api = new ApiService(App.User))
                    await api.StartTrackingAsync(_deviceViewModel.Model.SerialNumber).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.DisplayError(ex);
                return;
            }

            // After the server accepts the request, the map is redrawn at once.
            this.DisplayMessage(AppResources.TrackingSessionSuccessfullyInitiated);

            await RefreshMapAsync().ConfigureAwait(false);
        }

        private async void OnStartFindMeClicked(object sender, EventArgs e)
        {
            if (!await DisplayAlert(string.Empty, AppResources.DoYouWantToStartFindMeSession, AppResources.StartFindMe, AppResources.Cancel))
                return;

            try
            {
                using (var api = new ApiService(App.User))
                    await api.StartFindMeAsync(_deviceViewModel.Model.SerialNumber).ConfigureAwait(false);

                // The button is disabled, on the main thread, only after the request succeeds. A
                // failure is shown, and the button stays available for another try.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => FindMeLayout.IsEnabled = false);
            }
            catch (Exception ex)
            {
                this.DisplayError(ex);
            }
        }

        /// <summary>
        /// Toggles the map type and relabels the button to match.
        /// </summary>
        private void OnMapTypeClicked(object sender, EventArgs e)
        {
            MapView.ToggleMapType();

            MapTypeButton.Text = MapView.GetMapTypeString();
        }

        private async void OnCameraClicked(object sender, EventArgs e)
        {
            MediaFile file;

            // Gallery is the accept button, so true picks from the library and false uses the
            // camera.
            if (await DisplayAlert(AppResources.UploadPicture, AppResources.TakeNewPhotoOrSelectFromPhotoLibrary, AppResources.Gallery, AppResources.Camera))
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    this.DisplayMessage(AppResources.NoPhotoGalleryAccess);
                    return;
                }

                // The picked photo is scaled so its larger side is at most 336, at compression
                // quality 85.
                var options = new PickMediaOptions
                {
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 336,
                    CompressionQuality = 85,
                    RotateImage = true
                };

                try
                {
                    file = await CrossMedia.Current.PickPhotoAsync(options).ConfigureAwait(false);
                }
                catch (MediaPermissionException)
                {
                    this.DisplayMessage(AppResources.NoPhotoGalleryAccess);
                    return;
                }
            }
            else
            {
                if (!CrossMedia.Current.IsCameraAvailable)
                {
                    this.DisplayMessage(AppResources.NoCameraAvaialble);
                    return;
                }

                if (!CrossMedia.Current.IsTakePhotoSupported)
                {
                    this.DisplayMessage(AppResources.NoCameraAccess);
                    return;
                }

                // The same size and quality limits as the gallery path, with cropping allowed.
                var options = new StoreCameraMediaOptions
                {
                    AllowCropping = true,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 336,
                    CompressionQuality = 85,
                    RotateImage = true
                };

                try
                {
                    file = await CrossMedia.Current.TakePhotoAsync(options).ConfigureAwait(false);
                }
                catch (MediaPermissionException)
                {
                    this.DisplayMessage(AppResources.NoCameraAccess);
                    return;
                }
            }

            // No file means the picker or camera gave nothing back, so nothing is uploaded.
            if (file == null) return;

            // The stream has the rotation applied, and its whole content is copied into one array
            // for the upload.
            var stream = file.GetStreamWithImageRotatedForExternalStorage();

            var bytes = Helper.CopyToArray(stream);

            try
            {
                using (var api = new ApiService(App.User))
                    await api.UploadImageAsync(_deviceViewModel.Model.SerialNumber, bytes).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Clearing the bytes keeps a picture the server did not accept from being shown.
                bytes = null;
                this.DisplayError(ex);
            }
            finally
            {
                // The media file is released whether the upload succeeded or not.
                file.Dispose();
            }

            if (bytes == null || bytes.Length == 0) return;

            DisplayUserImage(bytes);
        }

        private async void OnPositionQualityClicked(object sender, EventArgs e)
        {
            // The code after the alert may resume off the main thread, and RefreshMapAsync sends
            // its UI changes back itself.
            if (await DisplayAlert(null, AppResources.LowQualityPositionAlert, AppResources.OK, AppResources.Cancel).ConfigureAwait(false))
            {
                _showLowQualityPosition = true;

                await RefreshMapAsync().ConfigureAwait(false);
            }
        }

        protected override void OnAppearing()
        {
            // Loading starts before the base class handles the event.
            Start();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Background loading and position updates stop as soon as the page leaves the screen.
            Stop();

            base.OnDisappearing();
        }

        /// <summary>
        /// Each call makes new loaders and starts the work on the thread pool without awaiting it;
        /// the image fetch runs alongside the device list loader.
        /// </summary>
        public void Start()
        {
            Task.Run(async () => await RefreshUserImage().ConfigureAwait(false));

            _deviceLoader = new DeviceLoader();
            Task.Run(async () =>
            {
                await _deviceLoader.StartLoadDataAsync(OnDevicesUpdated).ConfigureAwait(false);
            });

            // The route loader and phone position updates run only with tracking permission, and
            // these are what trigger map refreshes.
            if (_deviceViewModel.AllowanceModel.TrackingAllowed)
            {
                _deviceLocationLoader = new DeviceLocationLoader(_deviceViewModel.Model.SerialNumber);
                Task.Run(async () =>
                {
                    await _deviceLocationLoader.StartLoadDataAsync(OnRouteUpdated).ConfigureAwait(false);
                });

                Task.Run(async () => await PositionService.StartPositionUpdateAsync(OnPositionChanged).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// The null checks cover a Stop before any Start; the route loader also stays null when
        /// tracking is not allowed.
        /// </summary>
        public void Stop()
        {
            if (_deviceLoader != null)
            {
                _deviceLoader.StopLoadData();
                _deviceLoader.Dispose();
            }

            if (_deviceLocationLoader != null)
            {
                _deviceLocationLoader.StopLoadData();
                _deviceLocationLoader.Dispose();
            }

            // Position updates are stopped even when tracking was never allowed and they were
            // never started.
            PositionService.StopPositionUpdate();
        }
    }
}
