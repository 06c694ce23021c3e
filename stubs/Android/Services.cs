// Stand-in for Android.Locations, AndroidX (AppCompatActivity, ContextCompat, NotificationCompat), Android.Gms.Tasks and Firebase messaging.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Locations
{
	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider) { Provider = provider; }
		public string Provider { get; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
		/// <summary>UTC time of the fix in milliseconds since 1970.</summary>
		public long Time { get; set; }
	}

	/// <summary>Hands the fixes the phone is given to the listeners that requested that provider.</summary>
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";
		internal static readonly LocationManager Instance = new LocationManager();
		readonly List<KeyValuePair<string, ILocationListener>> _listeners = new List<KeyValuePair<string, ILocationListener>>();
		readonly Dictionary<string, Location> _last = new Dictionary<string, Location>();

		/// <summary>
		/// Both minTimeMs and minDistanceM are ignored: each fix that Report gets for a provider
		/// goes to every listener on that provider.
		/// </summary>
		public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
		{
			lock (_listeners) _listeners.Add(new KeyValuePair<string, ILocationListener>(provider, listener));
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (_listeners) _listeners.RemoveAll(p => p.Value == listener);
		}

		public Location GetLastKnownLocation(string provider) { lock (_listeners) return _last.TryGetValue(provider, out var l) ? l : null; }

		/// <summary>A fix arrives from the given provider (on the main thread).</summary>
		public void Report(Location location)
		{
			List<ILocationListener> listeners;
			lock (_listeners)
			{
				_last[location.Provider] = location;
				listeners = _listeners.Where(p => p.Key == location.Provider).Select(p => p.Value).ToList();
			}
			foreach (var listener in listeners)
				listener.OnLocationChanged(location);
		}
	}
}

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Activity { }
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		/// <summary>Granted when the manifest declares it: the phone's user said yes to everything asked.</summary>
		public static Permission CheckSelfPermission(Context context, string permission) =>
			ActivityThread.Permissions.Contains(permission) ? Permission.Granted : Permission.Denied;

		public static Drawable GetDrawable(Context context, int id) => Android.Graphics.ImageDecoder.DecodeDrawable(Android.Graphics.ImageDecoder.CreateSource(context.Resources, id));
	}
}

namespace AndroidX.Core.App
{
	public static class NotificationCompat
	{
		public const int PriorityMax = 2;

		public class Builder : Java.Lang.Object
		{
			readonly Notification _notification = new Notification();
			public Builder(Context context, string channelId) { }
			/// <summary>
			/// The small icon, priority and channel are dropped, so the built notification does not
			/// carry them.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetLargeIcon(Bitmap icon) { _notification.LargeIcon = icon; return this; }
			public Builder SetContentTitle(string title) { _notification.ContentTitle = title; return this; }
			public Builder SetContentText(string text) { _notification.ContentText = text; return this; }
			public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
			public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
			public Builder SetPriority(int priority) => this;
			public Builder SetChannelId(string channelId) => this;
			public Notification Build() => _notification;
		}
	}
}

namespace Android.Gms.Tasks
{
	public interface IOnCompleteListener
	{
		void OnComplete(Task task);
	}

	/// <summary>An already finished task: listeners are called on the main thread.</summary>
	public class Task : Java.Lang.Object
	{
		internal Task(object result) { Result = new Java.Lang.Object { Value = result }; }
		/// <summary>
		/// IsSuccessful is always true, and there is no failure or exception as the real task can
		/// give.
		/// </summary>
		public bool IsSuccessful => true;
		public Java.Lang.Object Result { get; }
		public Task AddOnCompleteListener(IOnCompleteListener listener)
		{
			Android.OS.Looper.Post(() => listener.OnComplete(this));
			return this;
		}
	}
}

namespace Android.Gms.Extensions
{
	public static class TasksExtensions { }
}

namespace Firebase
{
	public class FirebaseApp : Java.Lang.Object
	{
		public static FirebaseApp InitializeApp(Context context) => new FirebaseApp();
	}
}

namespace Firebase.Messaging
{
	/// <summary>Gives a made token, kept until it is deleted.</summary>
	public class FirebaseMessaging : Java.Lang.Object
	{
		public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
		public string Token { get; private set; }
		public Android.Gms.Tasks.Task GetToken()
		{
			lock (this) Token ??= "phone-token-" + Guid.NewGuid().ToString("N");
			return new Android.Gms.Tasks.Task(Token);
		}
		public Android.Gms.Tasks.Task DeleteToken()
		{
			lock (this) Token = null;
			return new Android.Gms.Tasks.Task(null);
		}
	}

	public class RemoteMessage : Java.Lang.Object
	{
		public RemoteMessage(IDictionary<string, string> data) { Data = data; }
		public IDictionary<string, string> Data { get; }
	}

	public class FirebaseMessagingService : Service
	{
		public virtual void OnNewToken(string token) { }
		public virtual void OnMessageReceived(RemoteMessage message) { }
	}
}
