using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Phone;
using Xamarin.Essentials;
using Xunit;

namespace Veltelio.NextOfKin.Tests
{
	[CollectionDefinition("phone")]
	public class PhoneCollection : ICollectionFixture<PhoneFixture>
	{
	}

	/// <summary>
	/// The backend stand-in on its own port and the app booted on the phone stand-in, as the README
	/// starts them; shared by the tests of the "phone" collection, which run one at a time.
	/// </summary>
	public sealed class PhoneFixture : IDisposable
	{
		public const string SharedName = "group.no.veltelio.safecall.nextofkin";
		public static readonly int Port = FreePort();
		public static readonly string Host = "127.0.0.1:" + Port;
		public static readonly string Root = FindRoot();
		public static readonly string Home = Path.Combine(Path.GetTempPath(), "veltelio-phone-tests-" + Environment.ProcessId);

		private readonly Process _server;

		public PhoneFixture()
		{
			Environment.SetEnvironmentVariable("PHONE_HOME", Home);
			Run("bash", Path.Combine(Root, "stubs", "make-cert.sh"));

			var configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
			var start = new ProcessStartInfo("dotnet", Path.Combine(Root, "stubs", "ApiServer", "bin", configuration, "net10.0", "ApiServer.dll")) { RedirectStandardOutput = true };
			start.Environment["API_PORT"] = Port.ToString();
			_server = Process.Start(start);
			_server.OutputDataReceived += (s, e) => { };
			_server.BeginOutputReadLine();
			WaitForPort();

			Reset();
		}

		public PhoneScreen Phone { get; private set; }

		/// <summary>
		/// The app launched again on a phone with nothing stored but the host settings: Login.
		/// </summary>
		public string Reset(params (string Key, string Value)[] extras)
		{
			Close();
			foreach (var path in new[] { Path.Combine(Home, "secure.json"), Path.Combine(Home, "prefs") })
				if (File.Exists(path)) File.Delete(path); else if (Directory.Exists(path)) Directory.Delete(path, true);
			if (Directory.Exists(Path.Combine(Home, "data")))
				foreach (var file in Directory.GetFiles(Path.Combine(Home, "data"), "*", SearchOption.AllDirectories))
					File.Delete(file);
			Preferences.Set("ApiHost", Host, SharedName);
			Preferences.Set("IdPortenEndpointUrl", $"https://{Host}/idporten/", SharedName);
			return Launch(extras);
		}

		public string Launch(params (string Key, string Value)[] extras)
		{
			Phone = PhoneScreen.Boot(extras.ToDictionary(x => x.Key, x => x.Value));
			Phone.Run("wait 0.5");
			return Phone.Text;
		}

		/// <summary>
		/// The number of the first control on screen whose line holds the text.
		/// </summary>
		public int N(string text)
		{
			var line = Phone.Text.Split('\n').FirstOrDefault(x => Regex.IsMatch(x, @"^\s*\d+\. ") && x.Contains(text))
				?? throw new Xunit.Sdk.XunitException($"no control '{text}' on\n{Phone.Text}");
			return int.Parse(Regex.Match(line, @"\d+").Value);
		}

		public string Do(string command, string text = null)
		{
			Phone.Run(command);
			if (text != null)
				Assert.True(Phone.WaitFor(text, 15), $"'{text}' not shown after '{command}':\n{Phone.Text}");
			return Phone.Text;
		}

		public string Tap(string control, string text = null) => Do("tap " + N(control), text);

		/// <summary>
		/// Signs in with the password form and accepts the privacy policy: the Devices list.
		/// </summary>
		public string SignIn(string username = "nok", bool remember = true)
		{
			Reset();
			Do($"type {N("Username")} {username}");
			Do($"type {N("Password")} secret");
			if (!remember)
				Do("toggle " + N("[switch on]"));
			Tap("Login", "Accept");
			return Tap("Accept", "Mum's watch");
		}

		private static int FreePort()
		{
			var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static void WaitForPort()
		{
			var watch = Stopwatch.StartNew();
			while (true)
			{
				try
				{
					using (new TcpClient("127.0.0.1", Port))
						return;
				}
				catch (SocketException) when (watch.Elapsed.TotalSeconds < 60)
				{
					Thread.Sleep(200);
				}
			}
		}

		private static void Run(string file, string arguments)
		{
			using (var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true }))
			{
				process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException($"{file} {arguments} exited with {process.ExitCode}");
			}
		}

		private static string FindRoot()
		{
			var directory = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(directory.FullName, "VeltelioNextOfKin.sln")))
				directory = directory.Parent;
			return directory.FullName;
		}

		/// <summary>
		/// Closes the app's open activities, as clearing its data stops it, so Reset starts it afresh.
		/// </summary>
		private void Close()
		{
			if (Phone == null)
				return;
			using (var done = new ManualResetEventSlim())
			{
				Android.OS.Looper.Post(() => { Android.App.ActivityThread.Activities.ToList().ForEach(a => a.Finish()); done.Set(); });
				done.Wait();
			}
		}

		public void Dispose()
		{
			_server.Kill(true);
			_server.Dispose();
			if (Directory.Exists(Home))
				Directory.Delete(Home, true);
		}

		/// <summary>
		/// The app closed and started again from its icon with what it has stored (a cold start).
		/// </summary>
		public string Restart(params (string Key, string Value)[] extras)
		{
			Close();
			return Launch(extras);
		}
	}
}
