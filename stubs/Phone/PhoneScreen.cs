// Stand-in for the phone's display and touch: runs the main thread, makes renderers, prints the screen as text, takes commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Locations;
using Android.OS;
using Firebase.Messaging;
using Veltelio.NextOfKin.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using Application = Xamarin.Forms.Application;
using MapRenderer = Xamarin.Forms.Maps.Android.MapRenderer;
using Switch = Xamarin.Forms.Switch;

namespace Phone
{
	/// <summary>
	/// The phone: Boot starts SplashActivity with the given extras; Run takes one screen command and
	/// returns the screen once it has settled; Text is the screen last shown.
	/// </summary>
	public sealed class PhoneScreen
	{
		sealed class Control
		{
			public Action Tap, Long, Toggle;
			public Action<string> Type;
			public Action<int> Pick;
		}

		static readonly object Gate = new object();
		static PhoneScreen _phone;
		readonly Stopwatch _clock = Stopwatch.StartNew();
		readonly List<Control> _controls = new List<Control>();
		readonly List<AlertArguments> _alerts = new List<AlertArguments>();
		readonly ConditionalWeakTable<VisualElement, object> _tried = new ConditionalWeakTable<VisualElement, object>();
		List<Page> _appeared = new List<Page>();
		MapRenderer _map;
		FirebaseNotificationService _firebase;
		string _pending, _text = "";
		long _changedAt, _computes;

		PhoneScreen() { }

		public TextWriter Output { get; set; }

		/// <summary>The screen last shown.</summary>
		public string Text => _text;

		/// <summary>Starts the phone (once) and launches the app from its icon, the extras on the intent.</summary>
		public static PhoneScreen Boot(IDictionary<string, string> extras = null, TextWriter output = null)
		{
			lock (Gate)
			{
				if (_phone == null)
				{
					// The app's own files (IsolatedStorage) are kept on the phone too, beside its preferences.
					var home = Environment.GetEnvironmentVariable("PHONE_HOME") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".veltelio-phone");
					Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
					_phone = new PhoneScreen { Output = output };
					new Thread(_phone.Loop) { IsBackground = true, Name = "main" }.Start();
				}
				else if (output != null)
					_phone.Output = output;
			}
			Looper.Post(() =>
			{
				var intent = new Intent(Android.App.Application.Context, typeof(SplashActivity)).AddFlags(ActivityFlags.NewTask);
				foreach (var extra in extras ?? new Dictionary<string, string>())
					intent.PutExtra(extra.Key, extra.Value);
				Android.App.Application.Context.StartActivity(intent);
			});
			_phone.Settle(1500);
			return _phone;
		}

		/// <summary>Runs one command on the main thread, prints its answer, and returns the settled screen.</summary>
		public string Run(string command)
		{
			var words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return Text;
			if (words[0] == "wait")
			{
				Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)));
				return Text;
			}
			string answer = null;
			using (var done = new ManualResetEventSlim())
			{
				Looper.Post(() =>
				{
					try { answer = Execute(words, command); }
					catch (Exception e) { answer = "error: " + e.Message; }
					finally { done.Set(); }
				});
				done.Wait();
			}
			if (answer != null)
				Write(answer);
			Settle();
			return Text;
		}

		/// <summary>Waits until the screen shows the text; true when it did within the time.</summary>
		public bool WaitFor(string text, double seconds = 10)
		{
			var end = _clock.Elapsed.TotalSeconds + seconds;
			while (!Text.Contains(text) && _clock.Elapsed.TotalSeconds < end)
				Thread.Sleep(50);
			return Text.Contains(text);
		}

		/// <summary>Until the screen was redrawn and has not changed for quietMs (at most 15 s).</summary>
		void Settle(int quietMs = 600)
		{
			var computes = Interlocked.Read(ref _computes);
			var end = _clock.ElapsedMilliseconds + 15000;
			while (_clock.ElapsedMilliseconds < end)
			{
				Thread.Sleep(50);
				if (Interlocked.Read(ref _computes) > computes + 1 && _clock.ElapsedMilliseconds - Interlocked.Read(ref _changedAt) > quietMs && Looper.Pending == 0)
					return;
			}
		}

		void Write(string text)
		{
			lock (Gate)
				Output?.WriteLine(text);
		}

		void Loop()
		{
			Looper.Prepare();
			ActivityThread.Attach(typeof(SplashActivity).Assembly);
			MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, alert) => { lock (_alerts) _alerts.Add(alert); });
			var computedAt = 0L;
			while (true)
			{
				// Redrawn when the queue is idle, and at least every 300 ms while it is busy.
				if (Looper.RunOne(150) && _clock.ElapsedMilliseconds - computedAt < 300)
					continue;
				computedAt = _clock.ElapsedMilliseconds;
				string text;
				try { text = Compute(); }
				catch (Exception e) { text = "(screen failed: " + (e.InnerException ?? e).Message + ")"; Console.Error.WriteLine(e); }
				// Shown once two redraws agree, so passing states are not printed.
				if (text != _pending)
				{
					_pending = text;
					Interlocked.Exchange(ref _changedAt, _clock.ElapsedMilliseconds);
				}
				else if (text != _text)
				{
					_text = text;
					Interlocked.Exchange(ref _changedAt, _clock.ElapsedMilliseconds);
					Write(new string('-', 60) + "\n" + text);
				}
				Interlocked.Increment(ref _computes);
			}
		}

		#region Screen

		string Compute()
		{
			_controls.Clear();
			_map = null;
			var sb = new StringBuilder();
			var main = Application.Current?.MainPage;
			if (ActivityThread.Top == null)
				sb.AppendLine("(home screen)");
			else if (!(ActivityThread.Top is FormsAppCompatActivity) || main == null)
				sb.AppendLine("(" + ActivityThread.Top.GetType().Name + ")");
			else
			{
				var modal = main.Navigation.ModalStack.LastOrDefault();
				Appear(modal ?? main);
				var chain = new List<Page>();
				for (var page = modal ?? main; page != null; page = Shown(page))
					chain.Add(page);
				var leaf = chain.Last();
				var depth = chain.OfType<NavigationPage>().Sum(n => n.Navigation.NavigationStack.Count - 1);
				sb.AppendLine((depth > 0 ? "< " : "") + "== " + (string.IsNullOrEmpty(leaf.Title) ? leaf.GetType().Name : leaf.Title) + " ==");
				foreach (var tabs in chain.OfType<TabbedPage>())
					foreach (var tab in tabs.Children)
						Add(sb, tab == tabs.CurrentPage ? "tab*" : "tab", tab.Title, new Control { Tap = () => tabs.CurrentPage = tab });
				Visit(leaf, sb, false);
				foreach (var item in chain.SelectMany(p => p.ToolbarItems).ToList())
					Add(sb, "toolbar", item.Text ?? (item.IconImageSource as FileImageSource)?.File, new Control { Tap = () => ((IMenuItemController)item).Activate() });
			}
			lock (_alerts)
				foreach (var alert in _alerts)
					sb.AppendLine($"!! ALERT {alert.Title}: {alert.Message} [{string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(x => x != null))}]");
			var shown = NotificationManager.FromContext(Android.App.Application.Context).Shown;
			for (var i = 0; i < shown.Count; i++)
				sb.AppendLine($"  notification {i + 1}: {shown[i].Value.ContentTitle}: {shown[i].Value.ContentText} [{shown[i].Value.LargeIcon}]");
			return sb.ToString().TrimEnd();
		}

		static Page Shown(Page page) => page switch
		{
			FlyoutPage f => f.IsPresented ? f.Flyout : f.Detail,
			NavigationPage n => n.CurrentPage,
			TabbedPage t => t.CurrentPage,
			_ => null
		};

		/// <summary>Pages that came on screen appear (with the platform on), pages that left disappear.</summary>
		void Appear(Page root)
		{
			var now = new List<Page>();
			void Add(Page p)
			{
				if (p == null) return;
				now.Add(p);
				if (p is FlyoutPage f) { Add(f.Flyout); Add(f.Detail); }
				else Add(Shown(p));
			}
			Add(root);
			foreach (var page in Enumerable.Reverse(_appeared).Except(now).ToList())
				page.SendDisappearing();
			foreach (var page in now.Except(_appeared).ToList())
			{
				page.IsPlatformEnabled = true;
				page.SendAppearing();
			}
			_appeared = now;
		}

		IVisualElementRenderer Renderer(VisualElement element)
		{
			if (!_tried.TryGetValue(element, out _))
			{
				_tried.Add(element, null);
				try { Platform.CreateRendererWithContext(element, Forms.Context); }
				catch (Exception e) { Console.Error.WriteLine($"renderer for {element.GetType().Name} failed: {e}"); }
			}
			return Platform.GetRenderer(element);
		}

		AView Native(VisualElement element) => Renderer(element)?.View;

		int Add(StringBuilder sb, string kind, string text, Control control)
		{
			_controls.Add(control);
			sb.AppendLine($"{_controls.Count,3}. [{kind}] {text}");
			return _controls.Count;
		}

		static void Line(StringBuilder sb, string text)
		{
			if (!string.IsNullOrWhiteSpace(text))
				sb.AppendLine("     " + text);
		}

		/// <summary>Prints the element; in a row (inRow) texts are already on the row's line, only controls are added.</summary>
		void Visit(Element e, StringBuilder sb, bool inRow)
		{
			if (e is VisualElement ve)
			{
				Renderer(ve);
				if (!ve.IsVisible) return;
			}
			if (!inRow && e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
			{
				Add(sb, "tap", Inline(v), new Control { Tap = () => { foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v); } });
				inRow = true;
			}
			switch (e)
			{
				case Label _:
				case Image _:
					if (!inRow) Line(sb, Inline(e));
					return;
				case Xamarin.Forms.Maps.Map m:
					_map = Platform.GetRenderer(m) as MapRenderer;
					Line(sb, MapSummary());
					return;
				case Entry en:
					// Typing sets the whole text in one assignment and replaces what was there,
					// unlike typing on a phone, which edits the text at the cursor as keys are
					// pressed.
					Add(sb, en is Veltelio.NextOfKin.CustomEntry ce ? "entry " + ce.Image?.File : "entry", (string.IsNullOrEmpty(en.Placeholder) ? "" : en.Placeholder + ": ") + $"{(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}",
						new Control { Type = t => { if (Native(en) is Android.Widget.EditText et) et.Text = t; else en.Text = t; } });
					return;
				case Editor ed:
					Add(sb, "editor", ed.Text, new Control { Type = t => ed.Text = t });
					return;
				case Button b:
					Add(sb, b is Veltelio.NextOfKin.CustomButton ? "button, long" : "button", Caption(b), new Control
					{
						Tap = () => { if (Native(b)?.PerformClick() != true) ((IButtonController)b).SendClicked(); },
						Long = () => Native(b)?.PerformLongClick()
					});
					return;
				case ImageButton ib:
					Add(sb, "button", (ib.Source as FileImageSource)?.File, new Control { Tap = () => ((IButtonController)ib).SendClicked() });
					return;
				case Switch s:
					Add(sb, "switch " + (s.IsToggled ? "on" : "off"), "", new Control { Toggle = () => { if (Native(s) is Android.Widget.CompoundButton c) c.Toggle(); else s.IsToggled = !s.IsToggled; } });
					return;
				case CheckBox c:
					Add(sb, "check " + (c.IsChecked ? "on" : "off"), "", new Control { Toggle = () => c.IsChecked = !c.IsChecked });
					return;
				case Picker p:
					// Picking sets SelectedIndex directly, with no dialog, unlike a Xamarin.Forms
					// Picker on Android, where a tap opens a list to choose from.
					Add(sb, "picker", $"{p.Title}: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")} ({string.Join(", ", p.Items.Select((x, i) => i + "=" + x))})", new Control { Pick = i => p.SelectedIndex = i });
					return;
				case TimePicker tp:
					// The time and date below are set straight from the typed text, with no
					// dialog, unlike the Android pickers, which open a dialog on a tap.
					Add(sb, "time", tp.Time.ToString(@"hh\:mm"), new Control { Type = t => tp.Time = TimeSpan.Parse(t) });
					return;
				case DatePicker dp:
					Add(sb, "date", dp.Date.ToString("yyyy-MM-dd"), new Control { Type = t => dp.Date = DateTime.Parse(t) });
					return;
				case ActivityIndicator a:
					if (a.IsRunning) Line(sb, "[busy]");
					return;
				case ListView lv:
					VisitList(lv, sb);
					return;
			}
			foreach (var child in ((IElementController)e).LogicalChildren.ToList())
				Visit(child, sb, inRow);
		}

		void VisitList(ListView lv, StringBuilder sb)
		{
			var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
			if (lv.IsGroupingEnabled)
				for (var g = 0; g < items.Count; g++)
				{
					var group = items.GetGroup(g);
					Line(sb, "-- " + CellText(group.HeaderContent));
					for (var i = 0; i < group.Count; i++)
					{
						var (gi, ii, cell) = (g, i, group[i]);
						Row(sb, cell, () => lv.NotifyRowTapped(gi, ii, cell));
					}
				}
			else
				for (var i = 0; i < items.Count; i++)
				{
					var (index, cell) = (i, items[i]);
					Row(sb, cell, () => lv.NotifyRowTapped(index, cell));
				}
			if (items.Count == 0) Line(sb, "(empty list)");
			if (lv.IsRefreshing) Line(sb, "[refreshing]");
		}

		void Row(StringBuilder sb, Cell cell, Action tap)
		{
			Add(sb, "row", CellText(cell), new Control { Tap = tap });
			if (cell is ViewCell vc && vc.View != null)
				Visit(vc.View, sb, true);
		}

		string CellText(Cell cell) => cell switch
		{
			TextCell t => t.Text + " " + t.Detail,
			ViewCell v when v.View != null => Inline(v.View),
			_ => cell?.ToString()
		};

		/// <summary>The visible texts and image names under an element, on one line.</summary>
		static string Inline(Element e)
		{
			if (e is VisualElement ve && !ve.IsVisible) return "";
			switch (e)
			{
				case Label l: return l.Text ?? l.FormattedText?.ToString();
				case Image i: return i.Source is FileImageSource f ? "[" + f.File + "]" : i.Source is UriImageSource u ? "[" + u.Uri + "]" : i.Source is StreamImageSource ? "[photo]" : "";
				case Switch s: return s.IsToggled ? "(on)" : "(off)";
				case Button b: return "";
			}
			return string.Join(" ", ((IElementController)e).LogicalChildren.Select(Inline).Where(x => !string.IsNullOrWhiteSpace(x)));
		}

		/// <summary>The button's text or image; a bare button laid over a row is named by the row.</summary>
		static string Caption(Button b)
		{
			if (!string.IsNullOrEmpty(b.Text)) return b.Text;
			if (b.ImageSource is FileImageSource f) return f.File;
			for (var p = b.Parent; p != null && !(p is Page); p = p.Parent)
				if (Inline(p) is var text && text != "") return "(" + text + ")";
			return "";
		}

		string MapSummary()
		{
			var map = _map?.NativeMap;
			if (map == null) return "[map, not ready]";
			var sb = new StringBuilder($"[map {(map.MapType == GoogleMap.MapTypeSatellite ? "satellite" : map.MapType == GoogleMap.MapTypeHybrid ? "hybrid" : "normal")}: {map.Markers.Count} markers, {map.Circles.Count} circles, {map.Polylines.Sum(p => p.Points.Count)} route points]");
			foreach (var marker in map.Markers.Where(m => m.IsInfoWindowShown))
				sb.Append("\n     info window: " + ViewText(marker.InfoWindow));
			return sb.ToString();
		}

		static string ViewText(AView view) => view switch
		{
			Android.Widget.TextView t => t.Text.Replace("\n", ", "),
			Android.Views.ViewGroup g => string.Join(g is Android.Widget.LinearLayout { Orientation: Android.Widget.Orientation.Vertical } ? " / " : "", g.Children.Select(ViewText)),
			_ => ""
		};

		static string MarkerText(Android.Gms.Maps.Model.Marker m)
		{
			var icon = m.Icon?.Bitmap != null ? "label \"" + string.Join(" ", m.Icon.Bitmap.Drawn.Where(d => !d.StartsWith("box "))) + "\""
				: Android.App.Application.Context.Resources.GetResourceEntryName(m.Icon?.ResourceId ?? 0);
			return FormattableString.Invariant($"{icon} {m.Position} alpha {m.Alpha:0.##}") + (m.Title != null ? $" title \"{m.Title}\"" : "");
		}

		#endregion

		#region Commands

		string Execute(string[] words, string line)
		{
			// The command acts on the screen as it is now: a list may have been reset since the last redraw.
			Compute();
			int N(int i) => int.Parse(words[i]);
			Control C() => N(1) >= 1 && N(1) <= _controls.Count ? _controls[N(1) - 1] : throw new ArgumentException("no control " + words[1]);
			string Do(Delegate action, Action run)
			{
				if (action == null) return $"error: control {words[1]} does not take {words[0]}";
				run();
				return null;
			}
			var context = Android.App.Application.Context;
			var map = _map?.NativeMap;
			switch (words[0])
			{
				case "tap": return Do(C().Tap, () => C().Tap());
				case "long": return Do(C().Long, () => C().Long());
				case "toggle": return Do(C().Toggle, () => C().Toggle());
				case "type": return Do(C().Type, () => C().Type(Regex.Match(line, @"^\s*type\s+\d+\s?(.*)$").Groups[1].Value));
				case "pick": return Do(C().Pick, () => C().Pick(N(2)));
				case "back":
					if (ActivityThread.Top == null) return "(home screen)";
					ActivityThread.Top.OnBackPressed();
					return null;
				case "menu":
					var flyout = Application.Current?.MainPage as FlyoutPage ?? throw new InvalidOperationException("no menu on this screen");
					flyout.IsPresented = true;
					return null;
				case "refresh":
					return Refresh(Application.Current?.MainPage) ? null : "error: nothing to pull on this screen";
				case "yes":
				case "no":
				case "ok":
					AlertArguments alert;
					lock (_alerts)
					{
						alert = _alerts.FirstOrDefault() ?? throw new InvalidOperationException("no alert");
						_alerts.RemoveAt(0);
					}
					alert.SetResult(words[0] == "yes" || (words[0] == "ok" && alert.Accept != null));
					return null;
				case "gps":
					var fix = new Location(words.Length > 4 && words[4] == "network" ? LocationManager.NetworkProvider : LocationManager.GpsProvider)
					{
						Latitude = Num(words[1]), Longitude = Num(words[2]), Accuracy = (float)Num(words[3]), Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
					};
					((LocationManager)context.GetSystemService(Context.LocationService)).Report(fix);
					return null;
				case "push":
					var data = Regex.Matches(line, @"(\w+)=(""[^""]*""|\S+)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'));
					(_firebase ??= new FirebaseNotificationService()).OnMessageReceived(new RemoteMessage(data));
					return null;
				case "notify":
					var manager = NotificationManager.FromContext(context);
					var shown = manager.Shown[N(1) - 1];
					shown.Value.ContentIntent?.Send();
					if (shown.Value.AutoCancel) manager.Cancel(shown.Key);
					return null;
				case "map":
					if (map == null) return "error: no map on this screen";
					var sb = new StringBuilder(MapSummary());
					for (var i = 0; i < map.Markers.Count; i++)
						sb.Append($"\n  marker {i + 1}: {MarkerText(map.Markers[i])}");
					foreach (var c in map.Circles)
						sb.Append(FormattableString.Invariant($"\n  circle {c.Center} radius {c.Radius:0.#} m"));
					foreach (var p in map.Polylines)
						sb.Append($"\n  route #{p.Color:X8}: {string.Join(" ", p.Points)}");
					return sb.ToString();
				case "info":
					var marker = map?.Markers[N(1) - 1] ?? throw new InvalidOperationException("no map on this screen");
					marker.ShowInfoWindow();
					return marker.IsInfoWindowShown ? "info window: " + (ViewText(marker.InfoWindow) is var t && t != "" ? t : marker.Title) : "(no info window)";
				case "infotap":
					map.ClickInfoWindow(map.Markers[N(1) - 1]);
					return "clipboard: " + Xamarin.Essentials.Clipboard.GetTextAsync().Result;
				default:
					return "commands: tap N, long N, type N text, pick N index, toggle N, refresh, back, menu, yes, no, ok, gps LAT LON ACCURACY [network], push key=value..., notify N, map, info N, infotap N, wait S, quit";
			}
		}

		static double Num(string s) => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

		/// <summary>Pulls the first list with pull to refresh on screen: through its SwipeRefreshLayout when it has a renderer.</summary>
		bool Refresh(Element e)
		{
			if (e is ListView lv && lv.IsVisible && lv.IsPullToRefreshEnabled)
			{
				if (Native(lv)?.Parent is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout swipe) swipe.Pull();
				else ((IListViewController)lv).SendRefreshing();
				return true;
			}
			if (e is Page p && !(e is ContentPage))
				return Shown(p) is Page child && Refresh(child);
			return ((IElementController)e)?.LogicalChildren.Any(c => !(c is Page) && Refresh(c)) == true;
		}

		#endregion
	}
}
