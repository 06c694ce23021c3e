// Stand-in for the Xamarin.Forms Android platform: Forms.Init, the activity, the platform services on the main looper, renderer bases.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;
using AListView = Android.Widget.ListView;
using AView = Android.Views.View;
using EditText = Android.Widget.EditText;
using SwipeRefreshLayout = AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout;
using SwitchCompat = AndroidX.AppCompat.Widget.SwitchCompat;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
		public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
	}

	public static class Forms
	{
		public static Context Context { get; private set; }
		public static bool IsInitialized { get; private set; }

		/// <summary>Platform services on the main looper, system resources, then the app's renderers and dependencies.</summary>
		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized)
				return;
			IsInitialized = true;
			// The platform services, device info and idiom are fixed here: real Xamarin.Forms
			// reads the screen size, theme and idiom from the device, and it picks Tablet on wide
			// screens, while this stub always says Phone.
			Device.PlatformServices = new PhonePlatformServices();
			Device.Info = new PhoneDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}

		sealed class SystemResources : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		sealed class PhoneDeviceInfo : DeviceInfo
		{
			/// <summary>
			/// The screen is a fixed 1080 by 2160 pixels at scale 2, where the real values come
			/// from the device's display metrics.
			/// </summary>
			public override Size PixelScreenSize => new Size(1080, 2160);
			public override Size ScaledScreenSize => new Size(540, 1080);
			public override double ScalingFactor => 2;
		}

		sealed class PhoneTicker : Ticker
		{
			Timer _timer;
			protected override void EnableTimer() => _timer = new Timer(_ => Looper.Post(() => SendSignals()), null, 16, 16);
			protected override void DisableTimer() => _timer?.Dispose();
		}

		/// <summary>The image cache keeps nothing: pictures from the web are fetched each time.</summary>
		sealed class NoImageCache : IIsolatedStorageFile
		{
			public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.MinValue);
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new MemoryStream());
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new MemoryStream());
		}

		sealed class PhonePlatformServices : IPlatformServices
		{
			static readonly HashSet<Timer> Timers = new HashSet<Timer>();
			public bool IsInvokeRequired => !Looper.IsMainThread;
			public string RuntimePlatform => Device.Android;
			/// <summary>
			/// The theme is always Light, while the real service follows the device's night mode.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public void BeginInvokeOnMainThread(Action action) => Looper.Post(action);
			public Ticker CreateTicker() => new PhoneTicker();
			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
			public string GetHash(string input) => GetMD5Hash(input);
			public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
			/// <summary>
			/// Both targetElementType and useOldSizes are ignored, and each named size maps to one
			/// fixed number, while the real service works the size out from the element type and
			/// the device's font settings.
			/// </summary>
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
				size switch { NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Large => 22, NamedSize.Title => 24, NamedSize.Header => 96, _ => 18 };
			public Color GetNamedColor(string name) => Color.Default;
			public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri, cancellationToken);
			public IIsolatedStorageFile GetUserStoreForApplication() => new NoImageCache();
			/// <summary>
			/// The URI is only printed here, where the real service starts an activity to open it.
			/// </summary>
			public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] " + uri);
			public void QuitApplication() { }
			/// <summary>
			/// Every view measures 100 by 20 whatever the constraints, while the real service
			/// measures the native view.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

			/// <summary>Runs the callback on the main thread every interval while it answers true.</summary>
			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => Looper.Post(() =>
				{
					if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
					else lock (Timers) { Timers.Remove(timer); timer.Dispose(); }
				}));
				lock (Timers) Timers.Add(timer);
				timer.Change(interval, Timeout.InfiniteTimeSpan);
			}
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		Application _application;
		bool _started;

		protected void LoadApplication(Application application)
		{
			_application = application;
			Application.SetCurrentApplication(application);
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (_application != null && !_started) { _started = true; _application.SendStart(); }
		}

		/// <summary>Back goes to the top modal page, then the main page, then closes an open flyout; unhandled, the activity closes.</summary>
		public override void OnBackPressed()
		{
			var main = _application?.MainPage;
			var modal = main?.Navigation.ModalStack.LastOrDefault();
			if (modal != null) { if (!modal.SendBackButtonPressed()) main.Navigation.PopModalAsync(); }
			else if (main?.SendBackButtonPressed() == true) { }
			else if (main is FlyoutPage { IsPresented: true } flyout) flyout.IsPresented = false;
			else base.OnBackPressed();
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public interface IVisualElementRenderer : IRegisterable
	{
		AView View { get; }
		void SetElement(VisualElement element);
	}

	public static class Platform
	{
		static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
		public static IVisualElementRenderer GetRenderer(VisualElement element) => Renderers.TryGetValue(element, out var r) ? r : null;
		public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer) => Renderers.AddOrUpdate(element, renderer);

		/// <summary>The renderer registered for the element (and its visual), or null when none is.</summary>
		public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
		{
			var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
			// When no renderer is registered, this stub gives null, while the real platform falls
			// back to a default renderer.
			if (renderer == null)
				return null;
			SetRenderer(element, renderer);
			renderer.SetElement(element);
			return renderer;
		}
	}

	public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer(Context context) : base(context) { }
		public TElement Element { get; private set; }
		public virtual AView View => this;

		public void SetElement(VisualElement element)
		{
			var old = Element;
			if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
			Element = (TElement)element;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
			if (element != null) element.PropertyChanged += OnElementPropertyChanged;
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer(Context context) : base(context) { }
		public TNativeView Control { get; private set; }
		public override AView View => Control ?? base.View;
		protected void SetNativeControl(TNativeView control, global::Android.Views.ViewGroup container = null)
		{
			Control = control;
			if (container != null) container.AddView(control);
			AddView(container ?? (AView)control);
		}
	}

	public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
	{
		public ButtonRenderer(Context context) : base(context) { }
		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			if (Control == null)
			{
				SetNativeControl(new global::Android.Widget.Button(Context));
				Control.Click += (s, a) => ((IButtonController)Element)?.SendClicked();
			}
			// Only Text reaches the native button, while the real renderer also maps colors, font,
			// image, padding and more.
			if (e.NewElement != null) Control.Text = e.NewElement.Text;
		}
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Button.TextProperty.PropertyName) Control.Text = Element.Text;
		}
	}

	/// <summary>The text field behind entries and pickers: it shows NativeText and (for entries) types into the element.</summary>
	public abstract class EditTextRenderer<TView> : ViewRenderer<TView, EditText> where TView : View
	{
		protected EditTextRenderer(Context context) : base(context) { }
		protected abstract string NativeText { get; }
		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			if (Control == null)
			{
				SetNativeControl(new EditText(Context));
				Control.TextChanged += (s, a) => OnNativeTextChanged();
			}
			if (e.NewElement != null) Control.Text = NativeText;
		}
		protected virtual void OnNativeTextChanged() { }
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) => Control.Text = NativeText;
	}

	public class EntryRenderer : EditTextRenderer<Entry>
	{
		public EntryRenderer(Context context) : base(context) { }
		protected override string NativeText => Element.Text;
		protected override void OnNativeTextChanged() => ((IElementController)Element).SetValueFromRenderer(Entry.TextProperty, Control.Text);
	}

	public class PickerRenderer : EditTextRenderer<Picker>
	{
		public PickerRenderer(Context context) : base(context) { }
		/// <summary>
		/// Tapping does not open a choice dialog as the real picker renderer does: the field only
		/// shows the title or the chosen item.
		/// </summary>
		protected override string NativeText => Element.SelectedIndex < 0 ? Element.Title : Element.Items[Element.SelectedIndex];
	}

	public class TimePickerRenderer : EditTextRenderer<TimePicker>
	{
		public TimePickerRenderer(Context context) : base(context) { }
		protected override string NativeText => DateTime.Today.Add(Element.Time).ToString(Element.Format ?? "t");
	}

	public class DatePickerRenderer : EditTextRenderer<DatePicker>
	{
		public DatePickerRenderer(Context context) : base(context) { }
		protected override string NativeText => Element.Date.ToString(Element.Format ?? "d");
	}

	public class SwitchRenderer : ViewRenderer<Switch, SwitchCompat>
	{
		public SwitchRenderer(Context context) : base(context) { }
		protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
		{
			if (Control == null)
			{
				SetNativeControl(new SwitchCompat(Context));
				Control.CheckedChange += (s, a) => ((IElementController)Element).SetValueFromRenderer(Switch.IsToggledProperty, a.IsChecked);
			}
			if (e.NewElement != null) Control.Checked = e.NewElement.IsToggled;
		}
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Switch.IsToggledProperty.PropertyName) Control.Checked = Element.IsToggled;
		}
	}

	/// <summary>The list sits in a SwipeRefreshLayout, enabled with pull to refresh.</summary>
	public class ListViewRenderer : ViewRenderer<ListView, AListView>
	{
		SwipeRefreshLayout _refresh;
		public ListViewRenderer(Context context) : base(context) { }
		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			if (Control == null)
			{
				_refresh = new SwipeRefreshLayout(Context);
				_refresh.Refresh += (s, a) => ((IListViewController)Element).SendRefreshing();
				SetNativeControl(new AListView(Context), _refresh);
			}
			if (e.NewElement != null) _refresh.Enabled = e.NewElement.IsPullToRefreshEnabled;
		}
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			_refresh.Enabled = Element.IsPullToRefreshEnabled;
		}
	}

	public static class ResourceManager
	{
		/// <summary>The drawable named like the file (extension dropped), or null.</summary>
		public static global::Android.Graphics.Drawables.Drawable GetDrawable(Context context, string name)
		{
			var id = context.Resources.GetIdentifier(Path.GetFileNameWithoutExtension(name), "drawable", context.PackageName);
			// A matching resource still gives a blank Drawable, where the real call loads the
			// image.
			return id == 0 ? null : new global::Android.Graphics.Drawables.Drawable();
		}
	}

	public static class ColorExtensions
	{
		public static AColor ToAndroid(this Color self) =>
			AColor.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
	}
}

namespace Xamarin.Forms.Maps.Android
{
	using global::Android.Gms.Maps;

	public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
	{
		public MapRenderer(Context context) : base(context) { }
		public GoogleMap NativeMap { get; private set; }

		protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
		{
			// The real renderer asks the new MapView for its map, but this stub does not call
			// GetMapAsync, so OnMapReady runs only when something else asks.
			if (Control == null)
				SetNativeControl(new MapView(Context));
		}

		void IOnMapReadyCallback.OnMapReady(GoogleMap map)
		{
			NativeMap = map;
			SetMapType();
			OnMapReady(map);
		}

		protected virtual void OnMapReady(GoogleMap map) { }

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Map.MapTypeProperty.PropertyName) SetMapType();
		}

		void SetMapType()
		{
			if (NativeMap != null)
				NativeMap.MapType = Element.MapType == MapType.Satellite ? GoogleMap.MapTypeSatellite : Element.MapType == MapType.Hybrid ? GoogleMap.MapTypeHybrid : GoogleMap.MapTypeNormal;
		}
	}
}

namespace Xamarin
{
	public static class FormsMaps
	{
		/// <summary>
		/// This method does nothing, while the real call sets up the maps library for the activity.
		/// </summary>
		public static void Init(global::Android.App.Activity activity, Bundle bundle) { }
	}
}

namespace Xamarin.Essentials
{
	public static class Platform
	{
		/// <summary>
		/// This method does nothing, while the real Essentials call records the activity and
		/// watches its lifecycle.
		/// </summary>
		public static void Init(global::Android.App.Activity activity, Bundle bundle) { }
	}

	public class WebAuthenticatorCallbackActivity : global::Android.App.Activity { }
}
