/*
 * Wraps a map Pin with what the app draws around it: a colour type, a text label, an opacity based
 * on the position's age, and a GPS precision rating. Three constructors build it from the user's
 * own position, from a device with an optional newer location, or from a single stored location.
 * Each constructor sets PinType and PositionTime before calling InitializeAlpha, which reads both.
 * PositionIsValid becomes true only when coordinates were present; otherwise Pin keeps its default
 * position.
 */
using System;
using Xamarin.Forms.Maps;

namespace Veltelio.NextOfKin
{
	public class CustomPin
	{
		private const string TimeFormat = "HH:mm";

		/// <summary>
		/// The user's own pin is always Blue and valid, with a fixed Id. Its PositionTime stays
		/// null, so InitializeAlpha keeps it at full opacity.
		/// </summary>
		public CustomPin(Position userPosition)
		{
			PinType = CustomPinType.Blue;
			Id = "Device";
			Pin = new Pin() { Position = new Xamarin.Forms.Maps.Position(userPosition.Latitude, userPosition.Longitude) };
            PositionIsValid = true;
			Accuracy = userPosition.Accuracy;
			InitializeAlpha();
		}

		public CustomPin(Device device, DeviceLocation deviceLocation = null, string customLabel = null)
		{
			PinType = GetCustomPinType(device);
			Id = "Device_" + device.Id;

			Xamarin.Forms.Maps.Position? position = null;
			if (device.Latitude != null && device.Longitude != null)
			{
				position = new Xamarin.Forms.Maps.Position(device.Latitude.Value, device.Longitude.Value);
			}
			PositionTime = device.PositionTime;
			// A supplied location replaces the device's position only when both of its coordinates
			// are set. It always replaces PositionTime, Hdop, NumberOfSatellites and Accuracy.
			if (deviceLocation != null)
			{
				if (deviceLocation.Latitude != null && deviceLocation.Longitude != null)
				{
					position = new Xamarin.Forms.Maps.Position(deviceLocation.Latitude.Value, deviceLocation.Longitude.Value);
				}
				PositionTime = deviceLocation.Time;
				Hdop = deviceLocation.Hdop;
				NumberOfSatellites = deviceLocation.NumberOfSatellites;
				Accuracy = deviceLocation.Accuracy;
			}

			Pin = new Pin();
			if (position != null)
			{
                Pin.Position = position.Value;
                PositionIsValid = true;
			}

			// An explicit label wins; otherwise the label is the formatted position time.
			CustomLabel = customLabel ?? FormatPositionTime(PositionTime);

			InitializeAlpha();
		}

		/// <summary>
		/// A location-history pin is always Black. Its Id is prefixed with DeviceLocation_, so it
		/// differs from the Device_ ids.
		/// </summary>
		public CustomPin(DeviceLocation deviceLocation, string customLabel = null)
		{
			PinType = CustomPinType.Black;
			Id = "DeviceLocation_" + deviceLocation.Id;
			Pin = new Pin();
			if (deviceLocation.Latitude != null && deviceLocation.Longitude != null)
			{
				Pin.Position = new Xamarin.Forms.Maps.Position(deviceLocation.Latitude.Value, deviceLocation.Longitude.Value);
                PositionIsValid = true;
			}

			PositionTime = deviceLocation.Time;
			CustomLabel = customLabel ?? FormatPositionTime(PositionTime);
			InitializeAlpha();
		}

        /// <summary>
        /// Map pin alpha
        /// </summary>
        public float Alpha { get; set; }

        /// <summary>
        /// Custom label set by render
        /// </summary>
		public string CustomLabel { get; set; }

        /// <summary>
        /// Custom label alpha
        /// </summary>
		public float CustomLabelAlpha { get; set; }

        /// <summary>
        /// Get position precision string
        /// </summary>
		public string PositionPrecision
		{
			get
			{
				// Starts as Bad and is raised only by a matching pair of satellite count and HDOP.
				// Fewer than four satellites always stay Bad. For example, 6 satellites give Good
				// with Hdop 1, Medium with Hdop 3 and Bad with Hdop 4. Five satellites need Hdop 0
				// for Good.
				var precision = AppResources.Bad;
				if (NumberOfSatellites == 4)
				{
					if (Hdop < 3)
					{
						precision = AppResources.Medium;
					}
				} 
				else if (NumberOfSatellites == 5)
				{
					if (Hdop == 0)
					{
						precision = AppResources.Good;
					}
					else if (Hdop == 1 || Hdop == 2)
					{
						precision = AppResources.Medium;
					}
				}
				else if (NumberOfSatellites == 6 || NumberOfSatellites == 7)
				{
					if (Hdop < 2)
					{
						precision = AppResources.Good;
					}
					else if (Hdop == 2 || Hdop == 3)
					{
						precision = AppResources.Medium;
					}
				}
				else if (NumberOfSatellites > 7)
				{
					if (Hdop < 3)
					{
						precision = AppResources.Good;
					}
					else if (Hdop == 3)
					{
						precision = AppResources.Medium;
					}
				}
				return precision;
			}
		}

		public DateTime? PositionTime { get; private set; }

		public string Id { get; set; }

		public Pin Pin { get; set; }

		public CustomPinType PinType { get; set; }

		public int NumberOfSatellites { get; set; }

		public int Hdop { get; set; }

		public double Accuracy { get; set; }

		public bool PositionIsValid { get; private set; }

        /// <summary>
        /// Update alpha depending on PositionTime
        /// </summary>
		private void InitializeAlpha()
		{
            // These defaults apply to a fresh position or one with no time. PositionTime is
            // compared with UtcNow, so it is treated as UTC.
            Alpha = 1f;
			CustomLabelAlpha = 0.7f;
			if (PositionTime != null)
			{
				var timeSpan = DateTime.UtcNow - PositionTime.Value;
				// The second timeout is checked only after the first is exceeded. Past the first,
				// the pin fades to 0.7; past the second, both the pin and the label fade to 0.5.
				// Red and Blue pins keep full opacity in both cases.
				if (timeSpan.TotalMinutes > AppSettings.OldPositionTimeoutInMinutes)
				{
					if (timeSpan.TotalMinutes > AppSettings.OldPositionTimeout2InMinutes)
					{
						if (PinType != CustomPinType.Red && PinType != CustomPinType.Blue)
						{
							Alpha = 0.5f;
						}
						CustomLabelAlpha = 0.5f;
					}
					else
					{
						if (PinType != CustomPinType.Red && PinType != CustomPinType.Blue)
						{
							Alpha = 0.7f;
						}
					}
				}
			}
		}

        /// <summary>
        /// Set resource from state of device
        /// </summary>
        /// <param name="device">Device</param>
        /// <returns>CustomPinType</returns>
        private static CustomPinType GetCustomPinType(Device device)
		{
			// The checks run in priority order. No device gives Black, and an alarm date gives Red
			// before the battery level is looked at. A battery below 38 gives Yellow; otherwise
			// the pin is Green.
			if (device == null)
			{
				// Black
				return CustomPinType.Black;
			}

			if (device.AlarmDate != null)
			{
				// Red
				return CustomPinType.Red;
			}

			if (device.Battery < 38)
			{
				// Yellow
				return CustomPinType.Yellow;
			}

			// Green
			return CustomPinType.Green;
		}

        /// <summary>
        /// Format position time to time string
        /// </summary>
        /// <param name="time">Position time</param>
        /// <returns>Formatted time string</returns>
        private static string FormatPositionTime(DateTime? time)
		{
			// A null time or DateTime.MinValue yields the outdated text instead of a time.
			if (time != null && time != DateTime.MinValue)
			{
				// The time is compared in local time against DateTime.Now.
				var positionTime = time.Value.ToLocalTime();
				var now = DateTime.Now;
				string format;
				if (positionTime.Date == now.Date)
				{
					format = TimeFormat;
				}
				else
				{
					// Times after midnight seven days ago and before now show the weekday and
					// time; for example, a position two days ago at 15:30 shows its short day name
					// and 15:30. Older times, and future times on another day, include the date.
					var sevenDaysAgo = now.AddDays(-7).Date;
					if (sevenDaysAgo < positionTime && positionTime < now)
					{
						format = "ddd HH:mm";
					}
					else
					{
						format = "HH:mm dd.MM.yy ";
                    }
				}
				return positionTime.ToString(format);
			}
			return AppResources.PositionOutdated;
		}
    }
}
