/*
 * Wraps a Device model for binding. Each time Model is assigned, the overridden OnPropertyChanged
 * reruns Initialize. Initialize derives local times, image file names, a localized type name and a
 * status indicator from the model, and pushes them through private setters. Each setter compares
 * with the stored value first and raises a notification only when something differs. The status
 * indicator depends on the current time, so it is refreshed only when Model is reassigned.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	public class DeviceViewModel : BaseViewModel
	{
		private Device _model;
		private DeviceEventAllowance _allowanceModel;
		private DateTime? _activationDateLocal;
		private string _batteryImageFileName;
		private string _deviceTypeImageFileName;
		private string _deviceTypeName;
		private string _chargingImageFileName;
		private DateTime? _lastMessageInTimeLocal;
		private bool _statusImageVisible;
		private Color _statusDurationColor;
		private string _statusImageFileName;
		private string _statusDuration;

		/// <summary>
		/// Setting Model already triggers Initialize through OnPropertyChanged, so the explicit
		/// call runs it a second time. model must not be null: an equal null skips the setter, and
		/// Initialize then dereferences Model.
		/// </summary>
		public DeviceViewModel(Device model)
		{
			Model = model;
			Initialize();
		}

		public Device Model
		{
			get => _model;
			set
			{
				if (object.Equals(_model, value))
					return;
				_model = value;
				OnPropertyChanged();
			}
		}

		public DeviceEventAllowance AllowanceModel
		{
			get => _allowanceModel;
			set
			{
				if (object.Equals(_allowanceModel, value))
					return;
				_allowanceModel = value;
				OnPropertyChanged();
			}
		}

		public DateTime? ActivationDateLocal
		{
			get => _activationDateLocal;
			private set
			{
				if (ActivationDateLocal == value)
					return;
				_activationDateLocal = value;
				OnPropertyChanged();
			}
		}

		public string BatteryImageFileName
		{
			get => _batteryImageFileName;

			private set
			{
				if (string.Equals(_batteryImageFileName, value, StringComparison.Ordinal))
					return;
				_batteryImageFileName = value;
				OnPropertyChanged();
			}
		}

		public string DeviceTypeImageFileName
		{
			get => _deviceTypeImageFileName;

			private set
			{
				if (string.Equals(_deviceTypeImageFileName, value, StringComparison.Ordinal))
					return;
				_deviceTypeImageFileName = value;
				OnPropertyChanged();
			}
		}

		public string DeviceTypeName
		{
			get => _deviceTypeName;

			private set
			{
				if (string.Equals(_deviceTypeName, value, StringComparison.Ordinal))
					return;
				_deviceTypeName = value;
				OnPropertyChanged();
			}
		}

		public string ChargingImageFileName
		{
			get => _chargingImageFileName;

			private set
			{
				if (string.Equals(_chargingImageFileName, value, StringComparison.Ordinal))
					return;
				_chargingImageFileName = value;
				OnPropertyChanged();
			}
		}

		public DateTime? LastMessageInTimeLocal
		{
			get => _lastMessageInTimeLocal;
			private set
			{
				if (LastMessageInTimeLocal == value)
					return;
				_lastMessageInTimeLocal = value;
				OnPropertyChanged();
			}
		}

		public bool StatusImageVisible
		{
			get => _statusImageVisible;
			private set
			{
				if (_statusImageVisible == value)
					return;
				_statusImageVisible = value;
				OnPropertyChanged();
			}
		}

		public Color StatusDurationColor
		{
			get => _statusDurationColor;
			private set
			{
				if (_statusDurationColor == value)
					return;
				_statusDurationColor = value;
				OnPropertyChanged();
			}
		}

		public string StatusImageFileName
		{
			get => _statusImageFileName;

			private set
			{
				if (string.Equals(_statusImageFileName, value, StringComparison.Ordinal))
					return;
				_statusImageFileName = value;
				OnPropertyChanged();
			}
		}

		public string StatusDuration
		{
			get => _statusDuration;

			private set
			{
				if (string.Equals(_statusDuration, value, StringComparison.Ordinal))
					return;
				_statusDuration = value;
				OnPropertyChanged();
			}
		}

		public CustomPin ToCustomPin() => new CustomPin(Model);

		/// <summary>
		/// CallerMemberName makes every setter pass its own name. Only a change to Model, compared
		/// ordinally, recomputes the derived properties, and that happens after the base
		/// notification has been raised.
		/// </summary>
		protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			base.OnPropertyChanged(propertyName);

			if (string.Compare(propertyName, nameof(Model), StringComparison.Ordinal) == 0)
				Initialize();
		}

		/// <summary>
		/// When a source value is missing (no activation date, no last message time, not charging),
		/// the matching property is left as it was rather than cleared.
		/// </summary>
		private void Initialize()
		{
			if (Model.ActivationDate.HasValue)
				ActivationDateLocal = Model.ActivationDate.Value.ToLocalTime();
			BatteryImageFileName = GetBatteryImageFileName(Model.Battery);
			if (Model.Charging)
				ChargingImageFileName = "charging.png";
			DeviceTypeName = GetDeviceTypeName(Model.DeviceTypeId);
			DeviceTypeImageFileName = Model.IconURL;
			if (Model.LastMessageInTime.HasValue)
				LastMessageInTimeLocal = Model.LastMessageInTime.Value.ToLocalTime();
			InitializeStatusProperties(Model.SelfCheckWarning, Model.PositionTime);
		}

		/// <summary>
		/// Resets the four status properties to hidden, red and empty, then picks one case. A
		/// self-check warning shows the red self-check image with no duration. A position older
		/// than AppSettings.OldPositionTimeoutInMinutes shows the gray old-position image and its
		/// age. No position time shows the gray image without a duration. A recent position leaves
		/// the indicator hidden. The casts require RedColor and GrayColor in
		/// Application.Current.Resources.
		/// </summary>
		private void InitializeStatusProperties(bool selfCheckWarning, DateTime? positionTime)
		{
			var redColor = (Color)Application.Current.Resources["RedColor"];
			StatusImageVisible = false;
			StatusDurationColor = redColor;
			StatusImageFileName = null;
			StatusDuration = null;
			if (selfCheckWarning)
			{
				StatusImageVisible = true;
				StatusImageFileName = "status_failed_self_check_red.png";
			}
			else
			{
				var grayColor = (Color)Application.Current.Resources["GrayColor"];
				if (positionTime.HasValue)
				{
					// positionTime is subtracted from UtcNow, so it is expected in UTC. For
					// example, a position 90 minutes old against a 60-minute timeout would pass
					// the check and show 1h 30min.
					var duration = DateTime.UtcNow - positionTime.Value;
					if (duration.TotalMinutes > AppSettings.OldPositionTimeoutInMinutes)
					{
						StatusImageVisible = true;
						StatusDurationColor = grayColor;
						StatusImageFileName = "status_old_position_gray.png";
						StatusDuration = FormatTime(duration);
					}
				}
				else
				{
					StatusImageVisible = true;
					StatusDurationColor = grayColor;
					StatusImageFileName = "status_old_position_gray.png";
				}
			}
		}

		/// <summary>
		/// Uses three bands: over 24 hours gives &gt;24h; under one hour gives minutes only, so 45
		/// minutes gives 45min; otherwise it gives whole hours plus any nonzero minutes, so 90
		/// minutes gives 1h 30min and 2 hours gives 2h. The % prefix makes single-letter h and m
		/// parse as custom formats.
		/// </summary>
		private static string FormatTime(TimeSpan duration)
		{
			var s = string.Empty;
			if (duration.TotalHours > 24)
				s = ">24h";
			else if (duration.TotalHours < 1)
				s = duration.ToString("%m") + "min";
			else
			{
				s = duration.ToString("%h") + "h";
				if (duration.Minutes > 0)
					s += " " + duration.ToString("%m") + "min";
			}
			return s;
		}

		/// <summary>
		/// Several ids share one image, and any unlisted id falls back to device0.png.
		/// </summary>
		private static string GetDeviceTypeImageFileName(int deviceTypeId)
		{
			switch (deviceTypeId)
			{
				case 1:
				case 4:
				case 5:
				case 6:
				case 8:
				case 9:
				case 10:
				case 12:
				case 20:
				case 24:
					return $"device{deviceTypeId}.png";
				case 3:
				case 16:
				case 18:
					return "device3.png";
				case 11:
				case 25:
					return "device11.png";
				case 27:
					return "device25.png";
				default:
					return "device0.png";
			}
		}

		/// <summary>
		/// Scales the battery value to quarter steps. For example, 60 gives 2.4, which rounds to 2
		/// and yields battery2.png, and 100 gives battery4.png.
		/// </summary>
		private static string GetBatteryImageFileName(int battery) =>
			$"battery{Convert.ToInt32(Math.Round(battery / 25.0))}.png";

		/// <summary>
		/// Ids 3, 16 and 18 share one name. Id 25 picks a shorter name on small screens, and any
		/// other id keeps AppResources.Unknown.
		/// </summary>
		private static string GetDeviceTypeName(int deviceTypeId)
		{
			var deviceTypeName = AppResources.Unknown;
			switch (deviceTypeId)
			{
				case 1:
					deviceTypeName = AppResources.TriggerOne;
					break;
				case 3:
				case 16:
				case 18:
					deviceTypeName = AppResources.TrackOne;
					break;
				case 4:
					deviceTypeName = AppResources.TriggerTwo;
					break;
				case 5:
					deviceTypeName = AppResources.TriggerThree;
					break;
				case 6:
					deviceTypeName = AppResources.TrackThree;
					break;
				case 8:
					deviceTypeName = AppResources.WatchOne;
					break;
				case 9:
					deviceTypeName = AppResources.HomeOne;
					break;
				case 10:
					deviceTypeName = AppResources.WatchTwo;
					break;
				case 11:
					deviceTypeName = AppResources.TriggerFour;
					break;
				case 12:
					deviceTypeName = AppResources.TriggerFive;
					break;
				case 20:
					deviceTypeName = AppResources.SafemateHelp;
					break;
				case 24:
					deviceTypeName = AppResources.WatchThree;
					break;
				case 25:
					deviceTypeName = App.IsSmallScreen ? AppResources.TriggerThreeEnhancedShort : AppResources.TriggerThreeEnhanced;
					break;
			}
			return deviceTypeName;
		}
	}
}
