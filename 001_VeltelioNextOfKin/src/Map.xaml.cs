/*
 * Shows the user's devices and own position as pins on a map. OnAppearing starts a map refresh, a
 * device loader and position updates, each on a background task. Every update callback rebuilds
 * the pin list off the UI thread and then swaps it into the map on the main thread. Devices are
 * read from the static DeviceLoader.Devices, which OnDevicesUpdated fills from the loader before
 * refreshing. OnDisappearing stops the loader and the position updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapPage : ContentPage, IPage
	{
		private CustomMap MapView;
		private DeviceLoader _deviceLoader;

		public MapPage()
		{
			InitializeComponent();
			InitializeMap();
		}

		#region Map Stuff

		private void InitializeMap()
		{
			// Falls back to street view when the settings, or their map type, are null.
			var mapType = App.UserSettings?.MapType ?? MapType.Street;
			MapView = new CustomMap()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				MapType = mapType,
			};
			MapLayout.Children.Add(MapView);
			MapTypeButton.Text = MapView.GetMapTypeString();
		}

		private async Task RefreshMapAsync()
		{
			// Stays null while no device list is loaded, so the map then shows only the user's
			// pin.
			List<CustomPin> pins = null;
			var devices = DeviceLoader.Devices;
			if (devices != null)
			{
				pins = new List<CustomPin>();
				foreach (var device in devices)
				{
					// Devices without both coordinates, or whose pin reports an invalid position,
					// are skipped.
					if (device.Latitude == null || device.Longitude == null)
						continue;

					var pin = new CustomPin(device, null, device.Name);
					if (!pin.PositionIsValid)
						continue;

					pins.Add(pin);
				}
			}

			// After ConfigureAwait(false) the rest may run off the UI thread, which is why the map
			// is only touched inside BeginInvokeOnMainThread.
			var position = await PositionService.GetPositionAsync().ConfigureAwait(false);
			var userPin = position == null ? null : new CustomPin(position);

			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				// Center only when the map had no device pins before this refresh, so the first load
				// frames the devices, also after the user's pin came first, and later refreshes keep
				// the user's pan and zoom.
				var center = !MapView.Pins.Any(x => x.PinType != CustomPinType.Blue);

				MapView.Pins.Clear();
				if (pins != null)
					MapView.Pins.AddRange(pins);
				if (center)
					MapView.MoveToCenter();

				if (userPin != null)
					MapView.Pins.Add(userPin);
				MapView.Refresh();
			});
		}

		#endregion

		#region Event Handling

		private async void OnDevicesUpdated(object sender, EventArgs e)
		{
			// Copies the loader's latest data into the shared static list that RefreshMapAsync
			// reads.
			DeviceLoader.Devices = _deviceLoader.Data;
			await RefreshMapAsync().ConfigureAwait(false);
		}

		private async void OnPositionChanged(object sender, EventArgs e)
		{
			await RefreshMapAsync().ConfigureAwait(false);
		}

		private void OnMapTypeClicked(object sender, EventArgs e)
		{
			MapView.ToggleMapType();
			MapTypeButton.Text = MapView.GetMapTypeString();
		}
		#endregion

		#region Overrides

		protected override void OnAppearing()
		{
			var safeAreaInsets = On<iOS>().SafeAreaInsets();
			MapTypeLayout.Padding = new Thickness(7, 0, 0, 7 + safeAreaInsets.Bottom);
			Start();
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			Stop();
			base.OnDisappearing();
		}

		#endregion

		#region IPageInterface

		public void Start()
		{
			// This first refresh uses whatever DeviceLoader.Devices already holds, before the new
			// loader reports anything.
			Task.Run(async () => await RefreshMapAsync().ConfigureAwait(false));
			_deviceLoader = new DeviceLoader();
			Task.Run(async () =>
			{
				await _deviceLoader.StartLoadDataAsync(OnDevicesUpdated).ConfigureAwait(false);
			});
			Task.Run(async () => await PositionService.StartPositionUpdateAsync(OnPositionChanged).ConfigureAwait(false));
		}

		public void Stop()
		{
			// Guards against Stop running before Start has created a loader.
			if (_deviceLoader != null)
			{
				_deviceLoader.StopLoadData();
				_deviceLoader.Dispose();
			}
			PositionService.StopPositionUpdate();
		}

		#endregion
	}
}
