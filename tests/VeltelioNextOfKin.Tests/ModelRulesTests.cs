/*
 * Unit tests of model rules that need no phone: the JSON converters for API dates and times, the
 * position precision table, pin color, alpha and label, geocoder math and the string line helpers.
 * A small DataLoader subclass whose second load throws checks the polling loop, counting loads and
 * raised updates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace Veltelio.NextOfKin.Tests
{
	public class ModelRulesTests
	{
		[Fact]
		public void ConvertersReadAndWriteTheApiFormats()
		{
			// Dates arrive as milliseconds since the epoch: 86400000 ms is one day, giving 2
			// January 1970 in UTC.
			var log = JsonConvert.DeserializeObject<DeviceEventLog>("{\"date\":86400000,\"typeId\":3}");
			Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), log.Date);
			Assert.Equal(DateTimeKind.Utc, log.Date.Kind);

			var device = JsonConvert.DeserializeObject<Device>("{\"posTime\":null,\"alarmDate\":1000}");
			Assert.Null(device.PositionTime);
			Assert.Equal(1000, (device.AlarmDate.Value - DateTime.UnixEpoch).TotalMilliseconds);

			// A null time reads as TimeSpan.Zero; times are written as "HH:mm", so the unset start
			// becomes "00:00".
			var setup = JsonConvert.DeserializeObject<DeviceEventSetup>("{\"warnTimeFrom\":\"07:30\",\"warnTimeTo\":null}");
			Assert.Equal(new TimeSpan(7, 30, 0), setup.WarningTimeFrom);
			Assert.Equal(TimeSpan.Zero, setup.WarningTimeTo);

			var json = JsonConvert.SerializeObject(new DeviceEventSetup { WarningTimeTo = new TimeSpan(22, 5, 0) });
			Assert.Contains("\"warnTimeTo\":\"22:05\"", json);
			Assert.Contains("\"warnTimeFrom\":\"00:00\"", json);
		}

		/// <summary>
		/// More satellites tolerate a higher hdop: hdop 3 is Bad with 4 satellites but Medium with
		/// 6.
		/// </summary>
		[Theory]
		[InlineData(3, 0, "Bad")]
		[InlineData(4, 2, "Medium")]
		[InlineData(4, 3, "Bad")]
		[InlineData(5, 0, "Good")]
		[InlineData(6, 3, "Medium")]
		[InlineData(6, 4, "Bad")]
		[InlineData(8, 2, "Good")]
		[InlineData(9, 3, "Medium")]
		public void PositionPrecisionFollowsSatellitesAndHdop(int satellites, int hdop, string expected)
		{
			var pin = new CustomPin(new DeviceLocation { Id = "1", Latitude = 1, Longitude = 2, Time = DateTime.UtcNow }) { NumberOfSatellites = satellites, Hdop = hdop };
			Assert.Equal(expected, pin.PositionPrecision);
		}

		[Fact]
		public void DevicePinTypeAlphaAndLabelFollowStateAndAge()
		{
			var fresh = new CustomPin(new Device { Id = 1, Battery = 90, Latitude = 1, Longitude = 2, PositionTime = DateTime.UtcNow });
			Assert.Equal(CustomPinType.Green, fresh.PinType);
			Assert.Equal(1f, fresh.Alpha);
			Assert.Equal(DateTime.UtcNow.ToLocalTime().ToString("HH:mm"), fresh.CustomLabel);

			// A 30-minute-old position with low battery gives a yellow, half-transparent pin and
			// label.
			var old = new CustomPin(new Device { Id = 2, Battery = 20, Latitude = 1, Longitude = 2, PositionTime = DateTime.UtcNow.AddMinutes(-30) });
			Assert.Equal(CustomPinType.Yellow, old.PinType);
			Assert.Equal(0.5f, old.Alpha);
			Assert.Equal(0.5f, old.CustomLabelAlpha);

			// An alarm makes the pin red and opaque even though its position is 15 minutes old.
			var alarm = new CustomPin(new Device { Id = 3, Battery = 20, AlarmDate = DateTime.UtcNow, Latitude = 1, Longitude = 2, PositionTime = DateTime.UtcNow.AddMinutes(-15) });
			Assert.Equal(CustomPinType.Red, alarm.PinType);
			Assert.Equal(1f, alarm.Alpha);

			var noPosition = new CustomPin(new Device { Id = 4, Battery = 50 });
			Assert.False(noPosition.PositionIsValid);
			Assert.Equal(AppResources.PositionOutdated, noPosition.CustomLabel);
		}

		[Fact]
		public void GeocoderMeasuresDistanceAndZoom()
		{
			// Zoom level z spans 360 / 2^z degrees: 360 at zoom 0, 360/32 at zoom 5.
			Assert.Equal(360d, Geocoder.ToDegrees(0));
			Assert.Equal(360d / 32, Geocoder.ToDegrees(5));
			Assert.Equal(0d, Geocoder.DistanceInKilometers(59.9, 10.7, 59.9, 10.7));
			// One degree of latitude is about 111.2 km.
			Assert.InRange(Geocoder.DistanceInKilometers(0, 0, 1, 0), 111.1, 111.3);
			Assert.InRange(Geocoder.DistanceInKilometers(59.9139, 10.7522, 60.3913, 5.3221), 300, 310);
		}

		[Fact]
		public void TextLinesAreCountedAndTheLongestFound()
		{
			Assert.Equal("Mon 12:00", "12:00\nMon 12:00\nMo".GetLineWithMaxLength());
			Assert.Equal(3, "a\r\nb\nc".GetLinesCount());
			Assert.Equal(1, "single".GetLinesCount());
		}

		private class CountingLoader : DataLoader<string>
		{
			public int Calls;

			public CountingLoader() : base(TimeSpan.FromMilliseconds(20))
			{
			}

			/// <summary>
			/// Counts calls atomically, since rounds may run on other threads.
			/// </summary>
			protected override Task<string> LoadAsync()
			{
				// The second round fails; the loader logs it and goes on.
				var call = Interlocked.Increment(ref Calls);
				if (call == 2)
					throw new InvalidOperationException("offline");
				return Task.FromResult("load " + call);
			}
		}

		[Fact]
		public async Task LoaderPollsUntilStoppedAndSurvivesFailures()
		{
			var loader = new CountingLoader();
			var raised = 0;
			// Loads 1, 3 and 4 raise updates; load 2 throws and raises nothing. The third update
			// stops the loader, so there are 4 calls and Data is "load 4".
			var run = loader.StartLoadDataAsync((s, e) => { if (Interlocked.Increment(ref raised) == 3) loader.StopLoadData(); });

			// The 5 s timeout makes a loader that never stops fail the test instead of hanging.
			Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
			Assert.Equal(3, raised);
			Assert.Equal(4, loader.Calls);
			Assert.Equal("load 4", loader.Data);
			Assert.Contains(Logger.Lines, x => x.Contains("CountingLoader: offline"));
		}
	}
}
