// Stand-in for Android.App, Android.Content, Android.Content.PM, Android.Content.Res, Android.Media and the Manifest: activities, intents, resources, notifications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
		}
	}
}

namespace Android.Content.PM
{
	public enum Permission { Denied = -1, Granted = 0 }
	public enum LaunchMode { SingleTop = 1 }
}

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object { }

	public class Configuration : Java.Lang.Object
	{
		public Java.Util.Locale Locale { get; private set; }
		public void SetLocale(Java.Util.Locale locale) => Locale = locale;
	}

	public class Resources : Java.Lang.Object
	{
		internal readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
		public Configuration Configuration { get; } = new Configuration();
		public int GetIdentifier(string name, string defType, string defPackage) => Ids.TryGetValue(defType + "/" + name, out var id) ? id : 0;
		public string GetResourceEntryName(int id) => Ids.FirstOrDefault(p => p.Value == id).Key?.Split('/')[1] ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
		/// <summary>
		/// Does nothing here, while Android applies the configuration and metrics to these
		/// resources.
		/// </summary>
		public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics) { }

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}
	}
}

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }

	public class Context : Java.Lang.Object
	{
		public const string LocationService = "location";
		public Resources Resources => App.ActivityThread.Resources;
		public string PackageName => App.ActivityThread.PackageName;
		public AssetManager Assets { get; } = new AssetManager();
		/// <summary>
		/// Only LocationService gives a service here and every other name gives null, while Android
		/// returns its system services, such as the notification service, by name.
		/// </summary>
		public object GetSystemService(string name) => name == LocationService ? Locations.LocationManager.Instance : null;
		public void StartActivity(Intent intent) => App.ActivityThread.Start(intent);
		/// <summary>
		/// Returns this same context, so the configuration has no effect, unlike Android, which
		/// gives a new context that uses that configuration.
		/// </summary>
		public Context CreateConfigurationContext(Configuration configuration) => this;
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public Intent(Context context, Type type) { Component = type; }
		public Type Component { get; }
		public ActivityFlags Flags { get; private set; }
		public Bundle Extras { get; private set; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent PutExtras(Bundle extras)
		{
			foreach (var pair in extras.Map)
				PutExtra(pair.Key, pair.Value);
			return this;
		}
		public Intent PutExtra(string name, string value) { (Extras ??= new Bundle()).PutString(name, value); return this; }
		public string GetStringExtra(string name) => Extras?.GetString(name);
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Theme;
		public bool MainLauncher;
		public bool NoHistory { get; set; }
		public bool Exported;
		public LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { }
		public string[] Categories;
		public string DataHost, DataScheme;
	}

	public class Application : Context
	{
		public static Context Context { get; internal set; }
	}

	public class Service : Context { }

	public class Activity : Context
	{
		public Intent Intent { get; set; }
		public bool IsFinishing { get; private set; }
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnNewIntent(Intent intent) { }
		public virtual void OnBackPressed() => Finish();
		public void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			ActivityThread.Activities.Remove(this);
		}

		internal void Launch(Intent intent, bool isNew)
		{
			if (isNew) { Intent = intent; OnCreate(null); OnStart(); }
			else OnNewIntent(intent);
			OnResume();
		}
	}

	/// <summary>The phone's side of the app process: reads the manifest and resources, keeps the activity stack.</summary>
	public static class ActivityThread
	{
		public static string PackageName { get; private set; }
		public static HashSet<string> Permissions { get; } = new HashSet<string>();
		public static Resources Resources { get; } = new Resources();
		public static List<Activity> Activities { get; } = new List<Activity>();
		public static Activity Top => Activities.LastOrDefault();

		/// <summary>Loads AndroidManifest.xml and Resources/drawable from the app folder; drawable ids from the app's Resource.Drawable.</summary>
		public static void Attach(Assembly app)
		{
			var folder = AppContext.BaseDirectory;
			XNamespace android = "http://schemas.android.com/apk/res/android";
			var manifest = XDocument.Load(Path.Combine(folder, "AndroidManifest.xml")).Root;
			PackageName = (string)manifest.Attribute("package");
			foreach (var permission in manifest.Elements("uses-permission"))
				Permissions.Add((string)permission.Attribute(android + "name"));
			var known = app.GetTypes().FirstOrDefault(t => t.FullName.EndsWith(".Resource+Drawable"))?.GetFields() ?? new FieldInfo[0];
			var next = 0x7f071000;
			foreach (var file in Directory.GetFiles(Path.Combine(folder, "Resources", "drawable")).OrderBy(f => f, StringComparer.Ordinal))
			{
				var name = Path.GetFileName(file).Split('.')[0];
				var field = known.FirstOrDefault(f => f.Name == name);
				Resources.Ids["drawable/" + name] = field != null ? (int)field.GetValue(null) : next++;
			}
			Application.Context = new Application();
		}

		/// <summary>Starts an activity on the main thread; ClearTop to a SingleTop activity delivers the intent to it.</summary>
		public static void Start(Intent intent) => Looper.Post(() =>
		{
			var top = Top;
			var existing = Activities.LastOrDefault(a => a.GetType() == intent.Component);
			var singleTop = intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop;
			// A SingleTop activity already on top gets a new instance here unless ClearTop is set,
			// while Android delivers the intent to the existing one through onNewIntent.
			if (existing != null && intent.Flags.HasFlag(ActivityFlags.ClearTop))
			{
				foreach (var above in Activities.Skip(Activities.IndexOf(existing) + 1).ToList())
					above.Finish();
				if (singleTop)
				{
					existing.Launch(intent, false);
					return;
				}
				existing.Finish();
			}
			if (top != null && !top.IsFinishing && top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
				top.Finish();
			var activity = (Activity)Activator.CreateInstance(intent.Component);
			Activities.Add(activity);
			activity.Launch(intent, true);
		});
	}

	[Flags]
	public enum PendingIntentFlags { UpdateCurrent = 0x8000000, Mutable = 0x2000000 }

	public class PendingIntent : Java.Lang.Object
	{
		public Intent Intent { get; private set; }
		/// <summary>
		/// Ignores the request code and flags, so each call gives a new PendingIntent; Android
		/// matches an existing one, and with UpdateCurrent it replaces that one's extras.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
		public void Send() => Application.Context.StartActivity(Intent);
	}

	public enum NotificationImportance { Max = 5 }
	public enum NotificationVisibility { Public = 1 }

	public class NotificationChannel : Java.Lang.Object
	{
		/// <summary>
		/// Only the id is kept here; Android keeps the name, importance, lockscreen visibility,
		/// badge and do-not-disturb settings on the channel.
		/// </summary>
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
		public string Id { get; }
		public NotificationVisibility LockscreenVisibility { set { } }
		public void SetBypassDnd(bool bypass) { }
		public void SetShowBadge(bool show) { }
	}

	public class Notification : Java.Lang.Object
	{
		public string ContentTitle, ContentText;
		public Android.Graphics.Bitmap LargeIcon;
		public PendingIntent ContentIntent;
		public bool AutoCancel;
	}

	/// <summary>Keeps the notifications shown, by id, in the order they came.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();
		readonly List<KeyValuePair<int, Notification>> _shown = new List<KeyValuePair<int, Notification>>();
		public static NotificationManager FromContext(Context context) => Instance;
		public IList<NotificationChannel> NotificationChannels { get; } = new List<NotificationChannel>();
		public void CreateNotificationChannel(NotificationChannel channel) => NotificationChannels.Add(channel);
		public void Notify(int id, Notification notification) { lock (_shown) { Cancel(id); _shown.Add(new KeyValuePair<int, Notification>(id, notification)); } }
		public void Cancel(int id) { lock (_shown) _shown.RemoveAll(p => p.Key == id); }
		public IList<KeyValuePair<int, Notification>> Shown { get { lock (_shown) return _shown.ToList(); } }
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object { }
}

namespace Android.Media
{
	public enum RingtoneType { Notification = 2 }

	public class Ringtone : Java.Lang.Object
	{
		/// <summary>
		/// Plays nothing here, unlike Android's Ringtone.play.
		/// </summary>
		public void Play() { }
	}

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type) => new Android.Net.Uri();
		public static Ringtone GetRingtone(Context context, Android.Net.Uri uri) => new Ringtone();
	}
}
