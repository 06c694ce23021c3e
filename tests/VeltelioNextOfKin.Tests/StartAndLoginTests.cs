using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Veltelio.NextOfKin.Enums;
using Xunit;

namespace Veltelio.NextOfKin.Tests
{
	/// <summary>
	/// The README's jobs 1-9 (start, sign-in, privacy policy, menu) on the phone, and the login rules.
	/// </summary>
	[Collection("phone")]
	public class StartAndLoginTests
	{
		private readonly PhoneFixture _phone;

		public StartAndLoginTests(PhoneFixture phone)
		{
			_phone = phone;
		}

		/// <summary>
		/// Control numbers are looked up again for each field, since they depend on the current
		/// screen; with waitText null, Login taps and returns without waiting.
		/// </summary>
		private string Login(string username, string password = "secret", string waitText = null)
		{
			_phone.Do($"type {_phone.N("Username")} {username}");
			_phone.Do($"type {_phone.N("Password")} {password}");
			return _phone.Tap("Login", waitText);
		}

		private string Menu(string item, string waitText)
		{
			_phone.Do("menu");
			// The "] " prefix makes the match fall on a line where the item follows a bracket, so
			// a menu entry is chosen over other lines that merely contain the word.
			return _phone.Tap("] " + item, waitText);
		}

		[Fact]
		public void StartOpensLoginThenRestoresUserPolicyAndLanguageAndOpensTheNotifiedDevice()
		{
			Assert.Contains("== Login ==", _phone.Reset());
			_phone.SignIn();
			Menu("Settings", "Language");
			// Option 2 of the first picker is expected to be svenska; the Restart below then
			// checks that the culture sv-SE came back from storage.
			_phone.Do($"pick {_phone.N("[picker]")} 2", "Language: svenska");
			Assert.Contains("== Devices ==", _phone.Restart());
			Assert.Equal("sv-SE", GlobalizationService.CurrentCulture.Name);
			// With the DeviceSerialNumber extra, the launch is expected to open that device's page
			// with a tab marked selected, not the Devices list.
			_phone.Restart(("DeviceSerialNumber", "VT-1002"));
			Assert.True(_phone.Phone.WaitFor("[tab*]", 15), _phone.Phone.Text);
			Assert.Contains("Tracker One", _phone.Phone.Text);
		}

		[Fact]
		public void PasswordLoginIgnoresAnEmptyFieldAndKeepsTheServersTypeAndMarketWithoutRemembering()
		{
			_phone.Reset();
			// Clearing the market means the "NO" asserted below can only come from this login.
			App.UserMarket = null;
			_phone.Do($"type {_phone.N("Username")} employee");
			_phone.Tap("Login");
			// With the password empty, one second with no ALERT shows the tap was ignored rather
			// than sent.
			Assert.DoesNotContain("ALERT", _phone.Do("wait 1"));
			// Switching remember off is why the Restart at the end of this part lands on Login
			// again.
			_phone.Do("toggle " + _phone.N("[switch on]"));
			Login("employee", waitText: "Accept");
			Assert.Equal(UserType.employee, App.User.UserType);
			Assert.Equal("NO", App.UserMarket);
			_phone.Tap("Accept", "Home unit");
			Assert.Contains("== Login ==", _phone.Restart());

			// Without secure storage the credentials, the user type too, are kept in files.
			_phone.Reset();
			// Reset deletes a directory at this path recursively, so the next test starts clean.
			Directory.CreateDirectory(Path.Combine(PhoneFixture.Home, "secure.json"));
			Login("employee", waitText: "Accept");
			_phone.Tap("Accept", "Home unit");
			Assert.Contains("== Devices ==", _phone.Restart());
			Assert.Equal(UserType.employee, App.User.UserType);
		}

		[Theory]
		[InlineData(401, "Incorrect username and password")]
		[InlineData(403, "Incorrect username and password")]
		[InlineData(408, "Incorrect username and password")]
		[InlineData(409, "single sign-on with Fjord ID")]
		[InlineData(500, "Error: Server down")]
		public void LoginStatusesGiveTheirMessages(int status, string text)
		{
			_phone.Reset();
			// 401 and 409 from the backend stand-in; the others from a host that answers that status.
			var host = status == 401 || status == 409 ? PhoneFixture.Host : StatusHost(status, "Server down");
			// A long press on Login shows the Host field, which is then set to the chosen host.
			_phone.Do("long " + _phone.N("Login"), "Host");
			_phone.Do($"type {_phone.N("Host")} {host}");
			// For example, 408: StatusHost answers 408 with "Server down", and the app is expected
			// to show the incorrect-credentials text rather than the server's message.
			Assert.Contains(text, Login(status == 409 ? "ssoonly" : "nok", status == 401 ? "wrong" : "secret", "ALERT"));
			Assert.Contains("== Login ==", _phone.Do("ok"));
		}

		[Theory]
		[InlineData("sms", "Enter the code you received by SMS")]
		[InlineData("email", "Enter the code you received by e-mail")]
		[InlineData("idporten", "Accept")]
		public void LoginGoesOnByTheServersType(string username, string text)
		{
			_phone.Reset();
			Login(username, waitText: text);
		}

		[Fact]
		public void TwoFactorCodeRefusesAWrongCodeAndBackRefillsLogin()
		{
			_phone.Reset();
			Login("sms", waitText: "Verify");
			_phone.Do($"type {_phone.N("Code")} 654321");
			_phone.Tap("Verify", "The code you entered is not valid");
			_phone.Do("ok");
			// Back is expected to return to Login with the username still filled in.
			_phone.Tap("Back", "Username: sms");
		}

		[Theory]
		[InlineData(true, "== Devices ==")]
		[InlineData(false, "== Login ==")]
		public void AcceptedCodeStoresTheUserOnlyWhenRemembered(bool remember, string onRestart)
		{
			_phone.Reset();
			// Clearing the user means the Username check below passes only if this code
			// verification stored it.
			App.User = null;
			if (!remember)
				_phone.Do("toggle " + _phone.N("[switch on]"));
			Login("email", waitText: "Verify");
			_phone.Do($"type {_phone.N("Code")} 123456");
			_phone.Tap("Verify", "Accept");
			Assert.Equal("email", App.User.Username);
			Assert.Equal("SE", App.UserMarket);
			_phone.Tap("Accept", "Dad's tracker");
			Assert.Contains(onRestart, _phone.Restart());
		}

		[Fact]
		public void IdPortenReportsCancelAndError()
		{
			_phone.Reset();
			Login("idporten-cancel", waitText: "Login was canceled");
			_phone.Do("ok");
			Login("idporten-error", waitText: "access_denied");
			Assert.Contains("== Login ==", _phone.Do("ok"));
		}

		[Fact]
		public void SingleSignOnListsTheHostsProvidersAndSignsInWithTheChosenOne()
		{
			_phone.Reset();
			_phone.Tap("Single sign-on", "Nordlys Login");
			_phone.Tap("Nordlys Login", "Single sign-on failed");
			_phone.Do("ok");
			_phone.Tap("Fjord ID", "Accept");
			Assert.Equal("nok", App.User.Username);
		}

		[Fact]
		public void ForgotPasswordSendsForAKnownUserOnly()
		{
			_phone.Reset();
			_phone.Do($"type {_phone.N("Username")} nobody");
			_phone.Tap("Forgot password", "Send");
			_phone.Tap("Send", "User not found");
			_phone.Do("ok");
			_phone.Do($"type {_phone.N("Username")} sms");
			_phone.Tap("Send", "have been sent");
			Assert.Contains("Username: sms", _phone.Do("ok"));
		}

		[Fact]
		public void LongPressShowsTheHostAndSevenLogoTapsToggleDebugAndConsole()
		{
			_phone.Reset();
			Assert.Contains("Host: " + PhoneFixture.Host, _phone.Do("long " + _phone.N("Login")));
			Assert.DoesNotContain("Host:", _phone.Do("long " + _phone.N("Login")));
			// Checking before each tap proves debug turns on exactly at the seventh tap, not
			// earlier.
			for (var i = 0; i < 7; i++)
			{
				Assert.False(AppSettings.IsDebugEnabled);
				_phone.Tap("logo.png");
			}
			Assert.True(AppSettings.IsDebugEnabled);
			Login("nok", waitText: "Accept");
			_phone.Tap("Accept", "Mum's watch");
			_phone.Do("menu");
			_phone.Tap("Console", "GET devices");
			_phone.Do("menu");
			for (var i = 0; i < 7; i++)
				_phone.Tap("menu_logo.png");
			Assert.False(AppSettings.IsDebugEnabled);
			Assert.DoesNotContain("Console", _phone.Do("menu"));
		}

		[Fact]
		public void PrivacyPolicyIsReadableFromTheMenuWithoutAccept()
		{
			_phone.SignIn();
			Assert.DoesNotContain("] Accept", Menu("Privacy policy", "== Privacy policy =="));
		}

		[Fact]
		public void MenuOpensItsPagesAndLogoutReturnsToLogin()
		{
			_phone.SignIn();
			Menu("Notifications", "Low battery");
			Menu("Settings", "Language");
			Menu("Devices", "Mum's watch");
			Menu("Logout", "== Login ==");
			Assert.Contains("== Login ==", _phone.Restart());
		}

		/// <summary>
		/// A host on this machine that answers one request with the status and message, over HTTPS
		/// with the backend stand-in's certificate.
		/// </summary>
		private static string StatusHost(int status, string message)
		{
			// The certificate comes from CERT_DIR, or else a folder in the user profile, with an
			// empty password.
			var certificates = Environment.GetEnvironmentVariable("CERT_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".veltelio-cert");
			var certificate = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(certificates, "server.pfx"), "");
			// Port 0 lets the system choose a free port, read back below after Start.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// The task is not awaited, so the host is returned at once; it serves one connection
			// and then stops listening.
			Task.Run(async () =>
			{
				using (var client = await listener.AcceptTcpClientAsync())
				using (var stream = new SslStream(client.GetStream()))
				{
					await stream.AuthenticateAsServerAsync(certificate);
					// One read of up to 8192 bytes takes the request, whose content is ignored.
					await stream.ReadAsync(new byte[8192]);
					// Content-Length is body.Length, which matches the byte count while status and
					// message are ASCII; for 500 the body is {"status":500,"message":"Server
					// down"}.
					var body = $"{{\"status\":{status},\"message\":\"{message}\"}}";
					await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status} Status\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
				}
				listener.Stop();
			});
			return "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
		}
	}
}
