/*
 * Tests the device screens through the shared scripted phone. It checks both what is drawn and
 * what the server stored, read back through Get as one fixed account. Screen text is a
 * line-per-element dump in which images appear as bracketed file names, so assertions match row
 * text and map summaries. Later tests call view models and services directly: alert rules,
 * notifications, the device loader and the globalization service. They check rules on rule ids,
 * list order, error messages and culture. Server and screen changes lag the commands, so Until
 * polls them with Thread.Sleep.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace Veltelio.NextOfKin.Tests
{
	/// <summary>The README's jobs 10-18 on the screen (devices, map, device tabs, notifications, settings, console,
	/// logout), then the view model and service rules they rest on.</summary>
	[Collection("phone")]
	public class DeviceJobsTests
	{
		/// <summary>
		/// The shared phone; the "phone" collection runs these tests one at a time with the other
		/// phone tests.
		/// </summary>
		private readonly PhoneFixture _phone;

		public DeviceJobsTests(PhoneFixture phone)
		{
			_phone = phone;
		}

		/// <summary>
		/// Always authenticates as the "nok" account; this file never reads another user's data.
		/// </summary>
		private static JsonNode Get(string path)
		{
			using (var client = new HttpClient())
			{
				var request = new HttpRequestMessage(HttpMethod.Get, $"https://{PhoneFixture.Host}/{path}");
				request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("nok:secret")));
				return JsonNode.Parse(client.Send(request).Content.ReadAsStringAsync().Result);
			}
		}

		/// <summary>
		/// The alert rules exactly as the server stores them for one device serial.
		/// </summary>
		private static JsonNode[] Rules(string serialNumber) => Get($"api/sec/nextofkin/devices/{serialNumber}/eventsetups").AsArray().ToArray();

		private static bool Until(Func<bool> done, double seconds = 10)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!done() && DateTime.UtcNow < end)
				Thread.Sleep(100);
			return done();
		}

		/// <summary>
		/// First throws when no screen line contains "[row] " followed by the text, so a missing
		/// row fails here.
		/// </summary>
		private string Row(string text) => _phone.Phone.Text.Split('\n').First(x => x.Contains("[row] " + text));

		[Fact]
		public void DevicesListShowsTypeBatteryChargingAndStatusAndOpensTheTappedDevice()
		{
			_phone.SignIn();
			Assert.Contains("[device8.png] Mum's watch Watch One VT-1001 [battery3.png]", Row("[device8.png]"));
			// A flat battery, a gray old-position icon and the position's age ending the row.
			Assert.EndsWith("Tracker One VT-1002 [battery0.png] [status_old_position_gray.png] 45min", Row("[device3.png]"));
			// A charging image sits between the battery level and the status icon.
			Assert.EndsWith("Home One VT-1003 [battery2.png] [charging.png] [status_old_position_gray.png]", Row("[device9.png]"));
			Assert.EndsWith("Trigger One VT-1004 [battery4.png] [status_failed_self_check_red.png]", Row("[device1.png]"));
			// Refresh must reload the list with the fourth device's name still present.
			Assert.Contains("Grandpa's button", _phone.Do("refresh"));
			Assert.Contains("VT-1004", _phone.Tap("Grandpa's button", "Tracking"));
		}

		[Fact]
		public void DevicesMapPinsDevicesAndPhoneAndRemembersTheMapType()
		{
			_phone.SignIn();
			_phone.Tap("Map", "markers");
			// The second argument is text the command waits for: seven markers, plus one circle
			// for the phone's accuracy.
			_phone.Do("gps 59.9100 10.7500 5", "[map normal: 7 markers, 1 circles");
			// The button names the current map type; each tap moves to the next, Street to
			// Satellite to Hybrid to normal.
			_phone.Tap("Street", "[map satellite:");
			_phone.Tap("Satellite", "[map hybrid:");
			// After the restart the map opens as Hybrid again, so the chosen type is stored.
			_phone.Restart();
			Assert.Contains("[button] Hybrid", _phone.Tap("Map", "[map hybrid:"));
			_phone.Tap("Hybrid", "[map normal:");

			// With the phone's position known and no device list yet, the devices still frame the map.
			_phone.Do("back", "Map");
			_phone.Do("wait 1");
			// Clearing the static list forces the case described above, so only the devices can
			// frame the map.
			DeviceLoader.Devices = null;
			_phone.Tap("Map", "[map normal: 7 markers");
			var center = ((StackLayout)App.Current.CurrentPage.FindByName("MapLayout")).Children.OfType<CustomMap>().Single().VisibleRegion.Center;
			// Rounding to three decimals keeps floating-point noise from failing the center check.
			Assert.Equal((61.672, 8.038), (Math.Round(center.Latitude, 3), Math.Round(center.Longitude, 3)));
		}

		[Fact]
		public void TrackingShowsRoutePhotoAndPhoneAndStartsSessionsAndUploadsAPhotoAsAllowed()
		{
			_phone.SignIn();
			_phone.Tap("Mum's watch", "[photo]");
			// The route loads slowly, so this wait is longer than the default.
			Assert.True(_phone.Phone.WaitFor("4 route points", 15), _phone.Phone.Text);
			_phone.Tap("button_feet.png", "start a tracking session");
			_phone.Do("yes", "tracking session was started");
			_phone.Do("ok");
			_phone.Tap("FindMe.png", "find-me session");
			_phone.Do("yes");
			// The find-me request reaches the server as a "findme" action some time after the
			// confirmation.
			Assert.True(Until(() => Get("state")["actions"].AsArray().Any(x => (string)x["action"] == "findme")));

			_phone.Do("back", "Dad's tracker");
			// The tracker's page has no find-me button.
			Assert.DoesNotContain("FindMe.png", _phone.Tap("Dad's tracker", "[map"));
			_phone.Do("wait 1");
			_phone.Do("gps 60.4000 5.3300 15", "Show low quality position");

			_phone.Do("back", "Home unit");
			// The home unit only shows its Tracking and Logs tabs, with no action buttons.
			Assert.DoesNotContain("[button]", _phone.Tap("Home unit", "[tab*] Tracking\n  2. [tab] Logs"));
			_phone.Do("back", "Grandpa's button");
			// The button device has no map but does offer the camera button.
			Assert.DoesNotContain("[map", _phone.Tap("Grandpa's button", "button_camera.png"));
			// The gallery pick reads from the fixture's pictures folder, so a small PNG file is
			// placed there first.
			Directory.CreateDirectory(Path.Combine(PhoneFixture.Home, "pictures"));
			File.WriteAllBytes(Path.Combine(PhoneFixture.Home, "pictures", "p.png"), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
			_phone.Tap("button_camera.png", "Gallery");
			_phone.Do("yes", "[photo]");
			Assert.Equal(69, (int)Get("state")["images"]["VT-1004"]);
		}

		[Fact]
		public void AlertsAddEditRejectMistakesDisableEnableAndDelete()
		{
			_phone.SignIn();
			_phone.Tap("Mum's watch", "Tracking");
			_phone.Tap("Alerts", "Add rule");
			_phone.Tap("Add rule", "Save");
			// Whitespace alone counts as an empty name and is rejected on Save.
			_phone.Do($"type {_phone.N("[entry]")}  ");
			_phone.Tap("Save", "The rule name can not be empty.");
			_phone.Do("ok");
			_phone.Do($"type {_phone.N("[entry]")} Night shift");
			_phone.Do($"type {_phone.N("[time]")} 23:00");
			// A 23:00 start against the current end is refused as starting after its end.
			_phone.Tap("Save", "must not be after its end");
			_phone.Do("ok");
			// N gives the index of the first element with that text, so +1 addresses the next time
			// field, the end time.
			_phone.Do($"type {_phone.N("[time]") + 1} 23:30");
			_phone.Do("toggle " + _phone.N("[switch off]"));
			_phone.Tap("Save", "[row] Night shift");
			// The saved rule is read back from the server to check its stored start time and
			// recipient flag.
			var rule = Rules("VT-1001").Single(x => (string)x["givenName"] == "Night shift");
			Assert.Equal("23:00", (string)rule["warnTimeFrom"]);
			Assert.True((bool)rule["manDownWarnRecipient"]);

			// The list reloads once more as it appears again; a toggle before that lands on the replaced row.
			_phone.Do("wait 2");
			// The element after the rule's name is its switch; turning it off removes the rule
			// from the server while the row stays, marked (off).
			_phone.Do("toggle " + (_phone.N("Night shift") + 1), "23:30 (off)");
			Assert.EndsWith("23:30 (off)", _phone.Phone.Text.Split('\n').Last(x => x.Contains("[row]")));
			Assert.DoesNotContain(Rules("VT-1001"), x => (string)x["givenName"] == "Night shift");
			// Turning it on again creates the rule on the server once more.
			_phone.Do("toggle " + (_phone.N("Night shift") + 1), "23:30 (on)");
			Assert.Contains(Rules("VT-1001"), x => (string)x["givenName"] == "Night shift");

			_phone.Tap("Night shift", "Delete");
			_phone.Tap("Delete", "delete this rule");
			_phone.Do("yes", "Add rule");
			// The list refreshes some time after the delete is confirmed, so the test polls for
			// the row to disappear.
			Assert.True(Until(() => !_phone.Phone.Text.Contains("Night shift")), _phone.Phone.Text);
			Assert.DoesNotContain(Rules("VT-1001"), x => (string)x["givenName"] == "Night shift");
		}

		[Fact]
		public void LogsShowAnIconPerEventType()
		{
			_phone.SignIn();
			_phone.Tap("Dad's tracker", "Tracking");
			var logs = _phone.Tap("Logs", "[status_mandown.png]");
			Assert.Contains("[status_alarm_red.png]", logs);
			Assert.Contains("[status_battery.png]", logs);
		}

		[Fact]
		public void NotificationTapMarksItReadAndOpensTheDevice()
		{
			_phone.SignIn();
			_phone.Do("menu");
			_phone.Tap("Notifications", "Low battery on Dad's tracker");
			Assert.Contains("VT-1002", _phone.Tap("Low battery on Dad's tracker", "Tracking"));
			// Opening the notification must also mark it read on the server.
			Assert.True((bool)Get("api/sec/nextofkin/notifications").AsArray().Single(x => (long)x["notId"] == 502)["read"]);
		}

		private void PickSwedish()
		{
			_phone.Do("menu");
			_phone.Tap("Settings", "[picker]");
			// Picker index 2 is Swedish, and the settings row confirms the choice.
			_phone.Do($"pick {_phone.N("[picker]")} 2", "Language: svenska");
		}

		[Fact]
		public void LanguageChoiceIsStoredAndApplied()
		{
			_phone.SignIn();
			PickSwedish();
			_phone.Restart();
			_phone.Do("menu");
			// After the restart the Swedish setting still applies, shown by the year-month-day
			// date in the notification list.
			Assert.Matches(@"Low battery on Dad's tracker \d{4}-\d\d-\d\d ", _phone.Tap("Notifications", "Low battery"));
			_phone.Do("menu");
			_phone.Tap("Settings", "Language: svenska");
		}

		[Fact]
		public void LogoutUnregistersPushAndClearsCredentialsSettingsRulesAndLanguage()
		{
			_phone.SignIn();
			PickSwedish();
			// Read before logout because logout clears the settings that hold it.
			var guiId = AppSettings.GuiId;
			Assert.True(Until(() => Get("state")["pushTokens"][guiId] != null), "no push token");
			// A stored rule file lets the test check that logout deletes local rules.
			FileManager.Write("DeviceEventSetup", "Device_1001", new[] { new DeviceEventSetup { Id = -1 } });
			_phone.Do("menu");
			_phone.Tap("Logout", "== Login ==");
			Assert.True(Until(() => Get("state")["pushTokens"][guiId] == null), "push token kept");
			Assert.Null(FileManager.Read<DeviceEventSetup[]>("DeviceEventSetup", "Device_1001"));
			Assert.Null(UserSettingsManager.GetSettings());
			// Logout must leave Swedish, whatever culture the phone itself uses.
			Assert.NotEqual("sv-SE", CultureInfo.DefaultThreadCurrentCulture.Name);
			// A fresh launch lands on the login page, so no stored credentials survive.
			Assert.Contains("== Login ==", _phone.Launch());
		}

		[Fact]
		public void ConsoleShowsTheLogLinesInDebugMode()
		{
			_phone.SignIn();
			_phone.Do("menu");
			Assert.DoesNotContain("Console", _phone.Phone.Text);
			// Seven taps on Version turn on debug mode, which adds the Console entry showing the
			// logger's lines.
			for (var i = 0; i < 7; i++)
				_phone.Tap("Version");
			Assert.Contains("ApiService: GET devices -> 200", _phone.Tap("Console", "GET devices"));
		}

		[Fact]
		public async Task AlertViewModelDisablesEnablesAndDeletesThroughTheServerAndSwapsIds()
		{
			_phone.SignIn();
			foreach (var name in new[] { "Rule A", "Rule B" })
			{
				var created = new AlertViewModel("VT-1004");
				created.Model.Name = name;
				Assert.True(await created.UpdateAsync());
			}
			var alerts = new AlertsViewModel(1004, "VT-1004");
			await alerts.RefreshAsync();
			var a = alerts.Items.Single(x => x.Model.Name == "Rule A");
			var b = alerts.Items.Single(x => x.Model.Name == "Rule B");
			var id = a.Model.Id;

			a.IsEnabled = false;
			Assert.True(Until(() => !a.IsBusy));
			// Disabling removes the rule from the server and negates its id locally, moving it to
			// the end of the list.
			Assert.Equal(-id, a.Model.Id);
			Assert.Same(a, alerts.Items.Last());
			Assert.DoesNotContain(Rules("VT-1004"), x => (long)x["deviceEventSetupId"] == id);
			// SetIsEnabledDirty flips the flag and the sign of the id together, in both
			// directions.
			a.SetIsEnabledDirty(true);
			Assert.Equal((true, id), (a.IsEnabled, a.Model.Id));
			a.SetIsEnabledDirty(false);
			Assert.Equal((false, -id), (a.IsEnabled, a.Model.Id));

			b.IsEnabled = false;
			Assert.True(Until(() => !b.IsBusy));
			// A rule disabled later goes after the earlier disabled one.
			Assert.Equal(new[] { a, b }, alerts.Items);
			b.IsEnabled = true;
			Assert.True(Until(() => !b.IsBusy));
			Assert.Equal(new[] { b, a }, alerts.Items);
			// Enabling recreates the rule on the server under a new, higher id and moves it back
			// to the front.
			Assert.Contains(Rules("VT-1004"), x => (long)x["deviceEventSetupId"] == b.Model.Id && b.Model.Id > id);

			await alerts.DeleteAsync(a);
			Assert.Equal(new[] { b }, alerts.Items);
			// Deleting a disabled rule removes it from the local file instead of the server.
			Assert.Empty(FileManager.Read<DeviceEventSetup[]>("DeviceEventSetup", "Device_1004"));
			Assert.True(await b.DeleteAsync());
			Assert.Empty(Rules("VT-1004"));

			var locked = new AlertViewModel("VT-1001", new DeviceEventSetup { Id = 2, Name = "Set by the alarm centre" });
			locked.IsEnabled = false;
			Assert.True(Until(() => !locked.IsBusy));
			// A rule the server refuses to remove stays enabled with its id and shows a message.
			Assert.Equal((true, 2L), (locked.IsEnabled, locked.Model.Id));
			Assert.True(_phone.Phone.WaitFor("This rule can not be disabled."), _phone.Phone.Text);
			_phone.Do("ok");
			Assert.False(await locked.DeleteAsync());
			Assert.True(_phone.Phone.WaitFor("This rule can not be deleted."), _phone.Phone.Text);
			_phone.Do("ok");

			// A failed server call keeps the rule's id: the server's for disable, the saved one for enable.
			Assert.False(await locked.DisableAsync());
			Assert.Equal(2L, locked.Model.Id);
			Assert.True(_phone.Phone.WaitFor("This alert rule can not be deleted"), _phone.Phone.Text);
			_phone.Do("ok");
			var notAllowed = new AlertViewModel("VT-1003", new DeviceEventSetup { Id = -7, Name = "Off" });
			// Enabling fails on a device that does not allow alert rules, keeping the negative
			// saved id.
			Assert.False(await notAllowed.EnableAsync());
			Assert.Equal(-7L, notAllowed.Model.Id);
			Assert.True(_phone.Phone.WaitFor("Alert rules are not allowed"), _phone.Phone.Text);
			_phone.Do("ok");
		}

		[Fact]
		public async Task AlertsViewModelListsServerRulesBeforeDisabledOnesAndAllowsFive()
		{
			_phone.SignIn();
			var serverCount = Rules("VT-1001").Length;
			// The first pass leaves room for one more rule, the second fills the limit. For
			// example, with two server rules and a limit of five: 2 disabled give 4 items and
			// adding on, 3 disabled give 5 and adding off.
			foreach (var (disabled, adding) in new[] { (AppSettings.MaxAlertsNumber - 1 - serverCount, true), (AppSettings.MaxAlertsNumber - serverCount, false) })
			{
				// Disabled rules carry negative ids from -101 down, so they never clash with
				// server ids.
				FileManager.Write("DeviceEventSetup", "Device_1001", Enumerable.Range(1, disabled).Select(i => new DeviceEventSetup { Id = -100 - i, Name = "Off " + i }).ToArray());
				var alerts = new AlertsViewModel(1001, "VT-1001");
				await alerts.RefreshAsync();
				// Server rules, all enabled, come first, followed by every disabled local rule.
				Assert.Equal(Enumerable.Range(0, serverCount + disabled).Select(i => i < serverCount), alerts.Items.Select(x => x.IsEnabled));
				Assert.Equal(adding, alerts.IsAddingEnabled);
			}
			// Removes the local disabled rules so later tests start without them.
			AlertsViewModel.DeleteDisabledItems();
		}

		[Fact]
		public async Task NotificationsViewModelRevertsAFailedMarkAndOpensTheDeviceAnyway()
		{
			// An unread notification triggers a mark call that fails for the unknown id 9999; a
			// read one makes no call.
			foreach (var read in new[] { false, true })
			{
				_phone.SignIn();
				var model = new NotificationsViewModel();
				var notification = new NotificationViewModel(new Notification { NotificationId = 9999, DeviceSerialNumber = "VT-1002", IsRead = read });
				model.SelectedItem = notification;
				await model.MarkSelectedItemAsReadAsync();
				// A failed mark reverts IsRead, so either way it ends at its starting value.
				Assert.Equal(read, notification.IsRead);
				Assert.Equal(!read, _phone.Phone.WaitFor("Unknown notification", 3));
				if (!read)
					_phone.Do("ok");
				// The device page opens even after the failed mark, and the selection is then
				// cleared.
				Assert.True(_phone.Phone.WaitFor("[tab*] Tracking"), _phone.Phone.Text);
				Assert.Contains("VT-1002", _phone.Phone.Text);
				Assert.Null(model.SelectedItem);
				Assert.False(model.SelectedItemIsBusy);
			}
		}

		[Fact]
		public void DeviceLoaderPollsTheDevicesFromTheApiAndSkipsFailedRounds()
		{
			_phone.SignIn();
			var user = App.User;
			foreach (var password in new[] { "secret", "wrong" })
			{
				App.User = new UserCredentials("nok", password, PhoneFixture.Host);
				// A 200 ms interval over 1.5 s allows several rounds; with the correct password at
				// least two must raise updates.
				var loader = new DeviceLoader { Interval = TimeSpan.FromMilliseconds(200) };
				var updates = 0;
				var run = loader.StartLoadDataAsync((s, e) => updates++);
				Thread.Sleep(1500);
				loader.StopLoadData();
				Assert.True(run.Wait(5000));
				Assert.Equal(password == "secret", updates >= 2);
				// With wrong credentials every round fails, no update is raised and Data stays
				// null.
				Assert.Equal(password == "secret" ? "VT-1001 VT-1002 VT-1003 VT-1004" : null, loader.Data == null ? null : string.Join(" ", loader.Data.Select(x => x.SerialNumber)));
			}
			// Puts back the signed-in user replaced inside the loop.
			App.User = user;
		}

		[Fact]
		public void GlobalizationServiceStartsDaysOnMondayAndSetsAndResetsTheCulture()
		{
			_phone.SignIn();
			try
			{
				GlobalizationService.SetCurrentCulture(new CultureInfo("en"));
				// Two-letter day names start on Monday even for English.
				Assert.Equal(new[] { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" }, GlobalizationService.ShortestDayNames);
				GlobalizationService.SetCurrentCulture(new CultureInfo("sv-SE"));
				// Setting a culture changes the default thread culture and the resource culture
				// together.
				Assert.Equal(("sv-SE", "sv-SE", "må"), (CultureInfo.DefaultThreadCurrentCulture.Name, AppResources.Culture.Name, GlobalizationService.ShortestDayNames[0]));
			}
			finally
			{
				GlobalizationService.ResetCurrentCulture();
			}
			var phone = DependencyService.Get<IGlobalizationService>().GetCurrentCulture().Name;
			// After the reset both follow the culture the platform service reports for the phone.
			Assert.Equal((phone, phone), (GlobalizationService.CurrentCulture.Name, CultureInfo.DefaultThreadCurrentCulture.Name));
		}
	}
}
