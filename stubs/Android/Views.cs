// Stand-in for Android.Views, Android.Widget and the AndroidX widgets: views as plain records, with the events the app hooks.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }
		public Context Context { get; }
		public ViewGroup Parent { get; internal set; }
		public Drawable Background { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams();
		/// <summary>
		/// Padding is dropped in this stub, unlike Android, which stores it and lays the content
		/// out inside it.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom) { }
		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
		public void PerformLongClick() => LongClick?.Invoke(this, new LongClickEventArgs());

		public class LongClickEventArgs : EventArgs { }
	}

	public class ViewGroup : View
	{
		public ViewGroup(Context context) : base(context) { }
		public List<View> Children { get; } = new List<View>();
		/// <summary>
		/// There is no check for a parent the child already has, unlike Android, which throws when
		/// the child is already in another group.
		/// </summary>
		public void AddView(View child) { Children.Add(child); child.Parent = this; }

		public class LayoutParams : Java.Lang.Object { }

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(LayoutParams source) { }
			public void SetMargins(int left, int top, int right, int bottom) { }
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public enum Orientation { Vertical = 1 }

	public class TextView : View
	{
		string _text = "";
		public TextView(Context context) : base(context) { }
		/// <summary>Setting a different text raises TextChanged, as typing does.</summary>
		public string Text
		{
			get => _text;
			set { value ??= ""; if (value == _text) return; _text = value; TextChanged?.Invoke(this, EventArgs.Empty); }
		}
		public event EventHandler TextChanged;
		public Typeface Typeface { set { } }
		public float TextSize { get; set; } = 14;
		public int LineHeight => (int)Math.Ceiling(TextSize * Context.Resources.DisplayMetrics.ScaledDensity * 1.2f);
		public int CompoundDrawablePadding { set { } }
		public Android.Text.InputTypes InputType { set { } }
		public void SetTextColor(Color color) { }
		public void SetTypeface(Typeface typeface, TypefaceStyle style) { }
		/// <summary>
		/// The unit is ignored and the number is kept as given, unlike Android, which converts it
		/// to pixels before TextSize reports it.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) { }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public class CompoundButton : Button
	{
		bool _checked;
		public CompoundButton(Context context) : base(context) { }
		public bool Checked
		{
			get => _checked;
			set { if (value == _checked) return; _checked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
		}
		public void Toggle() => Checked = !Checked;
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public Orientation Orientation { get; set; }
	}

	public class ListView : ViewGroup
	{
		public ListView(Context context) : base(context) { }
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class SwitchCompat : Android.Widget.CompoundButton
	{
		public SwitchCompat(Context context) : base(context) { }
		public Drawable ThumbDrawable { get; } = new Drawable();
		public Drawable TrackDrawable { get; } = new Drawable();
	}
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
	/// <summary>Pull to refresh: Pull() raises Refresh as the finger would.</summary>
	public class SwipeRefreshLayout : Android.Views.ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
		public bool Enabled { get; set; } = true;
		public event EventHandler Refresh;
		public void SetColorSchemeColors(params int[] colors) { }
		public void Pull()
		{
			if (!Enabled) return;
			Refresh?.Invoke(this, EventArgs.Empty);
		}
	}
}
