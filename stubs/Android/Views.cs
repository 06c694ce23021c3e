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
		public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(-2, -2);
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; }
		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
		public bool PerformLongClick() { var e = new LongClickEventArgs(true); LongClick?.Invoke(this, e); return LongClick != null && e.Handled; }

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}
	}

	public class ViewGroup : View
	{
		public ViewGroup(Context context) : base(context) { }
		public List<View> Children { get; } = new List<View>();
		public void AddView(View child) { Children.Add(child); child.Parent = this; }

		public class LayoutParams : Java.Lang.Object
		{
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width, Height;
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(LayoutParams source) : base(source.Width, source.Height) { }
			public int LeftMargin, TopMargin, RightMargin, BottomMargin;
			public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public enum Orientation { Horizontal = 0, Vertical = 1 }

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
		public Color TextColor { get; private set; }
		public Typeface Typeface { get; set; }
		public float TextSize { get; set; } = 14;
		public int LineHeight => (int)Math.Ceiling(TextSize * Context.Resources.DisplayMetrics.ScaledDensity * 1.2f);
		public int CompoundDrawablePadding { get; set; }
		public Drawable CompoundDrawableLeft { get; private set; }
		public Android.Text.InputTypes InputType { get; set; }
		public void SetTextColor(Color color) => TextColor = color;
		public void SetTypeface(Typeface typeface, TypefaceStyle style) => Typeface = typeface;
		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = unit == ComplexUnitType.Px ? size / Context.Resources.DisplayMetrics.ScaledDensity : size;
		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) => CompoundDrawableLeft = left;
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
		public Drawable ThumbDrawable { get; set; } = new Drawable { Name = "thumb" };
		public Drawable TrackDrawable { get; set; } = new Drawable { Name = "track" };
	}
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
	/// <summary>Pull to refresh: Pull() raises Refresh as the finger would.</summary>
	public class SwipeRefreshLayout : Android.Views.ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
		public bool Enabled { get; set; } = true;
		public bool Refreshing { get; set; }
		public int[] ColorScheme { get; private set; }
		public event EventHandler Refresh;
		public void SetColorSchemeColors(params int[] colors) => ColorScheme = colors;
		public void Pull()
		{
			if (!Enabled) return;
			Refreshing = true;
			Refresh?.Invoke(this, EventArgs.Empty);
		}
	}
}
