/*
 * Tests the Android layer of the app against the test server at PhoneFixture.Host and a scripted
 * phone shared by the "phone" collection. Most tests drive screens with text commands through
 * _phone.Do and Tap, then read what the server recorded through Get. Pushes, receipts and
 * renderers finish asynchronously, so tests poll with Until. Other tests skip the screens and call
 * platform classes directly: the Firebase service, the position service and the map renderer. They
 * then inspect the notification manager's Shown entries or the native map objects. Tests that
 * change statics such as the retry interval or App.User restore them in finally, because the
 * fixture outlives each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Widget;
using Firebase.Messaging;
using Veltelio.NextOfKin.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ANotificationManager = Android.App.NotificationManager;

namespace Veltelio.NextOfKin.Tests
{
	/// <summary>The README's jobs 19-23: push, map markers, phone position, language and control look on Android.</summary>
	[Collection("phone")]
	public class AndroidJobsTests
	{
		/// <summary>
		/// Shared by every class in the "phone" collection; xUnit runs a collection's tests one at
		/// a time, so they never drive the phone together.
		/// </summary>
		private readonly PhoneFixture _phone;

		public AndroidJobsTests(PhoneFixture phone)
		{
			_phone = phone;
		}

		/// <summary>
		/// Blocks on Send and Result and parses the body without checking the status code, so a
		/// failed request surfaces as a parse error or unexpected JSON.
		/// </summary>
		private static JsonNode Get(string path, string user = null)
		{
			using (var client = new HttpClient())
			{
				var request = new HttpRequestMessage(HttpMethod.Get, $"https://{PhoneFixture.Host}/{path}");
				// Only with a user name is Basic authentication added, pairing that name with the
				// fixture's shared password.
				if (user != null)
					request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(user + ":secret")));
				return JsonNode.Parse(client.Send(request).Content.ReadAsStringAsync().Result);
			}
		}

		/// <summary>
		/// Checks done every 100 ms until it holds or the time runs out, then asks once more, so a
		/// condition that turns true right at the deadline still passes; with the default 10 s that
		/// is about a hundred checks.
		/// </summary>
		private static bool Until(Func<bool> done, double seconds = 10)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!done() && DateTime.UtcNow < end)
				Task.Delay(100).Wait();
			return done();
		}

		/// <summary>
		/// A null GuiId is looked up as an empty key, and the null-conditional steps return null
		/// instead of throwing when the server holds no token for this install.
		/// </summary>
		private static string Token() => Get("state")["pushTokens"][AppSettings.GuiId ?? ""]?["token"]?.ToString();

		/// <summary>
		/// First throws when the server has no notification with that id, so call it only after the
		/// push has reached the server.
		/// </summary>
		private static bool Received(string user, long id) =>
			(bool)Get("api/sec/nextofkin/notifications", user).AsArray().First(x => (long)x["notId"] == id)["received"];

		/// <summary>A phone command's answer (map, info, infotap print theirs).</summary>
		private string Answer(string command)
		{
			// The writer is swapped in for exactly one command and cleared afterwards, so later
			// commands do not write into a finished answer.
			var output = new StringWriter();
			_phone.Phone.Output = output;
			_phone.Do(command);
			_phone.Phone.Output = null;
			return output.ToString();
		}

		/// <summary>
		/// Depth-first flattening: each element comes before its logical children, recursively.
		/// </summary>
		private static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

		/// <summary>
		/// Elements without a renderer add an empty piece between the spaces; tests only check that
		/// expected type names appear somewhere.
		/// </summary>
		private static string Renderers() => string.Join(" ", All(App.Current.CurrentPage).OfType<VisualElement>().Select(x => Platform.GetRenderer(x)?.GetType().FullName));

		/// <summary>
		/// Joins the text of every TextView under a view, with a group's children separated by "|";
		/// the info window check below relies on this to see labels and values alternate.
		/// </summary>
		private static string Text(Android.Views.View v) => v is TextView t ? t.Text : v is Android.Views.ViewGroup g ? string.Join("|", g.Children.Select(Text)) : "";

		[Fact]
		public void PushRegistersTheTokenShowsAMessageWithItsIconAndItsTapOpensTheDevice()
		{
			_phone.Reset();
			_phone.Do($"type {_phone.N("Username")} sms");
			_phone.Do($"type {_phone.N("Password")} secret");
			_phone.Tap("Login", "Code");
			_phone.Do($"type {_phone.N("Code")} 123456");
			_phone.Tap("Verify", "Accept");
			_phone.Tap("Accept", "Home unit");
			// Registration completes in the background after sign-in, so the test waits until the
			// server's stored token equals the one the device reports.
			Assert.True(Until(() => Token() == FirebaseMessaging.Instance.Token), "token not registered");

			// logTypeId 6 is expected to select the offline icon, shown after the title and
			// message.
			_phone.Do("push message=\"Home unit is offline\" title=Offline deviceSNNum=VT-1003 notId=601 logTypeId=6", "Offline: Home unit is offline [status_offline]");
			Assert.True(Until(() => Received("sms", 601)), "no receipt");
			// The regex takes the phone's local notification number for the offline message and
			// opens it; the device page for the notification's serial must follow.
			Assert.Contains("VT-1003", _phone.Do("notify " + System.Text.RegularExpressions.Regex.Match(_phone.Phone.Text, @"notification (\d+): Offline").Groups[1].Value, "Tracking"));
			// Once the notification is opened, its message must be gone from the screen.
			Assert.DoesNotContain("Home unit is offline", _phone.Phone.Text);
		}

		[Fact]
		public void MapShowsMarkersLabelsCirclesAndInfoWindowsAndCopiesCoordinates()
		{
			_phone.SignIn();
			_phone.Tap("Map", "markers");
			// The third number is the fix's accuracy in metres; it becomes the 3 m radius of the
			// phone's circle checked below.
			_phone.Do("gps 59.9100 10.7500 3");
			var map = Answer("map");
			Assert.Contains("marker 1: pin_green 59.9139,10.7522", map);
			Assert.Contains("marker 2: label \"Mum's watch\"", map);
			Assert.Contains("pin_red 60.39299,5.32415", map);
			Assert.Contains("marker 7: marker_blue 59.91,10.75", map);
			Assert.Contains("circle 59.91,10.75 radius 3 m", map);
			// Zero satellites give Bad precision, matching the precision table in the model tests.
			Assert.Contains("info window: Latitude: 59.9139 / Longitude: 10.7522 / Satellites: 0 / Precision: Bad", Answer("info 1"));
			// The address is resolved after the window first opens, so the test waits for it.
			Assert.True(_phone.Phone.WaitFor("Oslo, Norway"), "no address:\n" + _phone.Phone.Text);
			// Only device markers have info windows; the label marker and the phone's marker
			// answer without one.
			Assert.Contains("(no info window)", Answer("info 2"));
			Assert.Contains("(no info window)", Answer("info 7"));
			Assert.Contains("clipboard: 59.9139, 10.7522", Answer("infotap 1"));
		}

		[Fact]
		public void PhonePositionIsTheBetterOfTheGpsAndNetworkFixes()
		{
			_phone.SignIn();
			_phone.Tap("Map", "markers");
			// A 30 m GPS fix beats a 500 m network fix, then a 5 m network fix beats the 30 m GPS
			// one, so the provider never decides, only the accuracy.
			_phone.Do("gps 59.9100 10.7500 30");
			_phone.Do("gps 59.9200 10.7600 500 network");
			Assert.Contains("circle 59.91,10.75 radius 30 m", Answer("map"));
			_phone.Do("gps 59.9300 10.7700 5 network");
			Assert.Contains("circle 59.93,10.77 radius 5 m", Answer("map"));
		}

		[Fact]
		public void LanguageSetsThePlatformLocaleAndLogoutResetsItToThePhones()
		{
			_phone.SignIn();
			// The locale that logout must restore, taken from the environment when set.
			var phoneLocale = Environment.GetEnvironmentVariable("PHONE_LOCALE") ?? "nb_NO";
			_phone.Do("menu");
			_phone.Tap("Settings", "Language");
			// Picker index 2 must give sv_SE and index 0 en, in both the Java default locale and
			// the resources' configuration.
			foreach (var (index, locale) in new[] { (2, "sv_SE"), (0, "en") })
			{
				_phone.Do($"pick {_phone.N("Language")} {index}");
				Assert.Equal(locale, Java.Util.Locale.Default.ToString());
				Assert.Equal(locale, Android.App.Application.Context.Resources.Configuration.Locale.ToString());
			}
			_phone.Do("back");
			_phone.Do("back");
			_phone.Launch();
			_phone.Do("menu");
			_phone.Tap("Logout", "Login");
			Assert.Equal(phoneLocale, Java.Util.Locale.Default.ToString());
		}

		[Fact]
		public void RenderersRunForTheirElements()
		{
			_phone.Reset();
			var login = Renderers();
			Assert.Contains("Droid.CustomButtonRenderer", login);
			Assert.Contains("Droid.CustomEntryRenderer", login);
			Assert.Contains("Droid.SwitchRenderer", login);

			_phone.SignIn();
			Assert.Contains("Droid.ListViewRenderer", Renderers());
			_phone.Tap("Map", "markers");
			Assert.Contains("Droid.CustomMapRenderer", Renderers());
			_phone.Do("back");
			_phone.Tap("Mum's watch", "Alerts");
			_phone.Tap("Alerts", "Add rule");
			_phone.Tap("[row]", "Save");
			Assert.Contains("Droid.EntryRenderer", Renderers());
			Assert.Contains("Droid.TimePickerRenderer", Renderers());
			_phone.Do("menu");
			_phone.Tap("Settings", "Language");
			Assert.Contains("Droid.PickerRenderer", Renderers());

			// No reached screen shows a date picker, so one is rendered directly on the main
			// thread to check its native control's look.
			var date = new DatePicker();
			var renderer = Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => Platform.CreateRendererWithContext(date, Forms.Context)).Result;
			var control = ((Droid.DatePickerRenderer)renderer).Control;
			Assert.Null(control.Background);
			Assert.Equal(21f, control.TextSize);
		}

		[Fact]
		public async Task PushTokenIsRetriedUntilTakenAndANewerTokenEndsTheOldRetry()
		{
			_phone.Reset();
			var interval = PushNotificationService.RetryInterval;
			// Shortened so several retries fit into the waits below; the original value is
			// restored in finally.
			PushNotificationService.RetryInterval = TimeSpan.FromMilliseconds(200);
			try
			{
				// A fresh GuiId keeps the token lookup from matching an entry left by an earlier
				// test.
				AppSettings.GuiId = Guid.NewGuid().ToString("N");
				App.User = new UserCredentials("nok", "wrong", PhoneFixture.Host);
				var first = PushNotificationService.RegisterPushToken("first-token");
				await Task.Delay(700);
				// With the wrong password the first registration keeps retrying: after 700 ms,
				// about three intervals, it has not finished.
				Assert.False(first.IsCompleted);
				var second = PushNotificationService.RegisterPushToken("second-token");
				// Registering a newer token must end the older retry loop, within two seconds.
				Assert.True(first.Wait(2000));
				App.User = new UserCredentials("nok", "secret", PhoneFixture.Host);
				// Once the credentials are correct, only the newer token completes and ends up
				// stored on the server.
				Assert.True(second.Wait(5000));
				Assert.Equal("second-token", Token());
			}
			finally
			{
				App.User = null;
				PushNotificationService.RetryInterval = interval;
			}
		}

		/// <summary>
		/// A non-numeric logTypeId falls back to the checkmark icon.
		/// </summary>
		[Theory]
		[InlineData("1", "status_alarm_red")]
		[InlineData("3", "status_mandown")]
		[InlineData("102", "status_geofence")]
		[InlineData("x", "status_checkmark")]
		public void FirebaseMessageIsShownWithItsEventIcon(string logTypeId, string icon)
		{
			var service = new FirebaseNotificationService();
			service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["message"] = "Icon " + logTypeId, ["notId"] = "x", ["logTypeId"] = logTypeId }));
			Assert.True(Until(() => ANotificationManager.FromContext(null).Shown.Any(x => x.Value.ContentText == "Icon " + logTypeId)));
			// Shown keeps entries from earlier tests, so Last picks the newest notification with
			// this test's text.
			Assert.Equal(icon, ANotificationManager.FromContext(null).Shown.Last(x => x.Value.ContentText == "Icon " + logTypeId).Value.LargeIcon.ToString());
		}

		[Fact]
		public void FirebaseMessageWithoutTextIsDroppedAndANumericIdIsReceipted()
		{
			_phone.SignIn();
			// Counted before the send, so an unchanged count afterwards proves the whitespace-only
			// message showed nothing.
			var shown = ANotificationManager.FromContext(null).Shown.Count;
			var service = new FirebaseNotificationService();
			service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["message"] = " ", ["notId"] = "501" }));
			// A fixed pause rather than Until, because the test proves that nothing happens.
			Task.Delay(1500).Wait();
			Assert.Equal(shown, ANotificationManager.FromContext(null).Shown.Count);
			// A whitespace message is not receipted even though its notId is numeric.
			Assert.False(Received("nok", 501));
			service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["message"] = "Alarm", ["notId"] = "501" }));
			// A message without notId is still shown; only the receipt needs the id.
			service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string> { ["message"] = "Second" }));
			Assert.True(Until(() => Received("nok", 501)));
			// Two messages close together keep their own ids, so neither replaces the other.
			Assert.True(Until(() => ANotificationManager.FromContext(null).Shown.Count(x => x.Value.ContentText is "Alarm" or "Second") == 2));
			Assert.Equal(new[] { 1, 2 }, ANotificationManager.FromContext(null).Shown.Where(x => x.Value.ContentText is "Alarm" or "Second").Select(x => x.Key).Order());
		}

		[Fact]
		public void PositionServiceReportsTheFixWithTheBestTimeAdjustedAccuracy()
		{
			var service = new Droid.PositionService();
			service.StartPositionUpdateAsync().Wait();
			var manager = (LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
			var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			void Fix(string provider, double latitude, float accuracy, int secondsAgo) =>
				Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => manager.Report(new Location(provider) { Latitude = latitude, Longitude = 10, Accuracy = accuracy, Time = now - secondsAgo * 1000 })).Wait();
			try
			{
				Fix(LocationManager.GpsProvider, 1, 10, 60);
				// A 10 m GPS fix 60 s old loses to a fresh 50 m network fix, so age adds to a
				// fix's error.
				Fix(LocationManager.NetworkProvider, 2, 50, 0);
				Assert.Equal(2, service.Position.Latitude);
				// A 10 m GPS fix only 30 s old wins over the 50 m network fix, so 30 s of age
				// counts for less than 40 m.
				Fix(LocationManager.GpsProvider, 3, 10, 30);
				Assert.Equal(3, service.Position.Latitude);
				// The reported accuracy is the fix's own 10 m, not the age-adjusted value used for
				// the choice.
				Assert.Equal(10, service.Position.Accuracy);
			}
			finally
			{
				service.StopPositionUpdate();
			}
		}

		private static CustomMapRenderer Render(CustomMap map)
		{
			var renderer = (CustomMapRenderer)Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => Platform.CreateRendererWithContext(map, Forms.Context)).Result;
			// The native map is created asynchronously after the renderer exists.
			Assert.True(Until(() => renderer.NativeMap != null));
			// An empty action posted to the main thread and awaited lets work already queued
			// there, such as placing markers, run first.
			Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => { }).Wait();
			return renderer;
		}

		private static CustomPin DevicePin(int satellites, int hdop, string address = null)
		{
			// The location lies away from the device's own 1,1 coordinates; the info window below
			// shows the location's values, so the pin takes its position from the location.
			var location = new DeviceLocation { Latitude = 59.5, Longitude = 10.25, NumberOfSatellites = satellites, Hdop = hdop, Accuracy = 12, Time = DateTime.UtcNow };
			var pin = new CustomPin(new Device { Battery = 80, Latitude = 1, Longitude = 1 }, location, "Mum");
			pin.Pin.Address = address;
			return pin;
		}

		[Fact]
		public void MapInfoWindowIsOnlyForDevicePinsAndSplitsTheAddress()
		{
			// A device pin, the phone's position pin and a route point: only the device pin may
			// get an info window.
			var map = new CustomMap();
			map.Pins.Add(DevicePin(8, 1, "Storgata 1, 0155 Oslo, Norway"));
			map.Pins.Add(new CustomPin(new Position { Latitude = 59.6, Longitude = 10.3, Accuracy = 5 }));
			map.Route.Add(new CustomPin(new DeviceLocation { Latitude = 59.7, Longitude = 10.4, Time = DateTime.UtcNow }));
			var renderer = Render(map);
			var windows = renderer.NativeMap.Markers.Select(m => renderer.GetInfoContents(m)).ToList();
			Assert.Single(windows, w => w != null);
			// The address is split at each ", " onto its own line; 8 satellites with hdop 1 rate
			// as Good.
			Assert.Equal("Address: |Storgata 1\n0155 Oslo\nNorway|Latitude: |59.5|Longitude: |10.25|Satellites: |8|Precision: |Good", Text(windows.Single(w => w != null)));
			// Circles come from the device's 12 m and the phone's 5 m accuracy; the route point
			// adds none.
			Assert.Equal(new[] { 12d, 5d }, renderer.NativeMap.Circles.Select(c => c.Radius));
		}
	}
}
