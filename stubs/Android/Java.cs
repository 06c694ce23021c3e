// Stand-in for Java.Lang/Java.Util, Android.OS, Android.Runtime and Android.Util: base object, locale, bundle, build, main looper, units, log.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		internal object Value;
		public override string ToString() => Value?.ToString() ?? base.ToString();
		public void Dispose() => Dispose(true);
		protected virtual void Dispose(bool disposing) { }
	}
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		readonly string _name;
		public Locale(string name) { _name = name; }
		/// <summary>The phone's language: $PHONE_LOCALE, else Norwegian bokmål.</summary>
		public static Locale Default { get; set; } = new Locale(Environment.GetEnvironmentVariable("PHONE_LOCALE") ?? "nb_NO");
		public override string ToString() => _name;
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, string> Map = new Dictionary<string, string>();
		public void PutString(string key, string value) => Map[key] = value;
		public string GetString(string key) => Map.TryGetValue(key, out var v) ? v : null;
	}

	public enum BuildVersionCodes { Tiramisu = 33 }

	public static class Build
	{
		/// <summary>
		/// The SDK level is always 33, whatever the device.
		/// </summary>
		public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu; }
	}

	/// <summary>The main thread's queue: the phone runs it, everything the UI does is posted to it.</summary>
	public sealed class Looper
	{
		static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
		static Thread _main;
		public static bool IsMainThread => Thread.CurrentThread == _main;
		public static int Pending => Queue.Count;

		public static void Prepare()
		{
			_main = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(new MainContext());
		}

		public static void Post(Action action) => Queue.Add(action);

		/// <summary>Runs one queued action, waiting up to timeoutMs; a throw is printed as the crash it would be.</summary>
		public static bool RunOne(int timeoutMs)
		{
			if (!Queue.TryTake(out var action, timeoutMs))
				return false;
			try { action(); }
			catch (Exception e) { Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e); }
			return true;
		}

		sealed class MainContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
			public override void Send(SendOrPostCallback d, object state)
			{
				if (IsMainThread) { d(state); return; }
				using (var done = new ManualResetEventSlim())
				{
					Queue.Add(() => { try { d(state); } finally { done.Set(); } });
					done.Wait();
				}
			}
			public override SynchronizationContext CreateCopy() => this;
		}
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}
}

namespace Android.Util
{
	public enum ComplexUnitType { Dip = 1 }

	public class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// The density, scaled density and width are fixed, where the real metrics come from the
		/// display.
		/// </summary>
		public float Density { get; } = 2.0f;
		public float ScaledDensity { get; } = 2.0f;
		public int WidthPixels { get; } = 1080;
	}

	public static class TypedValue
	{
		/// <summary>
		/// The unit is ignored: every value is scaled as dips, so 10 gives 20 at density 2.
		/// </summary>
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => value * metrics.Density;
	}

	public static class Log
	{
		public static int Error(string tag, string message) { Console.Error.WriteLine($"E/{tag}: {message}"); return 0; }
	}
}

namespace Android.Icu.Text
{
	public class DateFormat : Java.Lang.Object { }
}
