// Stand-in for Android.Graphics, Android.Graphics.Drawables and Android.Text: plain records of what was set or drawn.
using System;
using System.Collections.Generic;
using Android.Content.Res;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int _argb;
		public Color(int argb) { _argb = argb; }
		public static Color Argb(int a, int r, int g, int b) => new Color((a << 24) | (r << 16) | (g << 8) | b);
		public static Color Rgb(int r, int g, int b) => Argb(255, r, g, b);
		public static Color White => Rgb(255, 255, 255);
		public static Color Black => Rgb(0, 0, 0);
		public static implicit operator int(Color color) => color._argb;
		public override string ToString() => "#" + _argb.ToString("X8");
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1 }

	public class Typeface : Java.Lang.Object
	{
		public TypefaceStyle Style { get; private set; }
		/// <summary>
		/// No font file is read: the style is Bold just when the asset path contains "Bold".
		/// </summary>
		public static Typeface CreateFromAsset(AssetManager assets, string path) =>
			new Typeface { Style = path.Contains("Bold") ? TypefaceStyle.Bold : TypefaceStyle.Normal };
	}

	/// <summary>A bitmap is the resource it came from and what was drawn on it.</summary>
	public class Bitmap : Java.Lang.Object
	{
		public enum Config { Argb8888 }
		public string Name { get; private set; }
		public List<string> Drawn { get; } = new List<string>();
		/// <summary>
		/// The size and config are ignored, and scaling gives an empty bitmap with no name or
		/// drawing.
		/// </summary>
		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap();
		public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter) => new Bitmap();
		internal static Bitmap FromResource(Resources resources, int id) => new Bitmap { Name = resources.GetResourceEntryName(id) };
		public override string ToString() => Name;
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeResource(Resources resources, int id) => id == 0 ? null : Bitmap.FromResource(resources, id);
	}

	public class Canvas : Java.Lang.Object
	{
		readonly Bitmap _bitmap;
		public Canvas(Bitmap bitmap) { _bitmap = bitmap; }
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) => _bitmap.Drawn.Add($"box {rect.Right - rect.Left}x{rect.Bottom - rect.Top} {paint.Color}");
		/// <summary>
		/// Translate does nothing here, so later drawing is not offset as on Android.
		/// </summary>
		public void Translate(float dx, float dy) { }
		internal void DrawText(string text) => _bitmap.Drawn.Add(text);
	}

	public class Paint : Java.Lang.Object
	{
		public enum Style { Fill, Stroke }
		public Color Color { get; set; }
		public bool AntiAlias { set { } }
		public float StrokeWidth { set { } }
		public float TextSize { get; set; } = 12;
		public void SetStyle(Style style) { }
		public Typeface SetTypeface(Typeface typeface) => typeface;
		/// <summary>Text is taken as half an em wide per character.</summary>
		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			bounds.Left = 0;
			bounds.Right = (int)Math.Ceiling((end - start) * TextSize / 2);
		}
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Right;
		public int Width() => Right - Left;
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;
		public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
	}

	public class ColorFilter : Java.Lang.Object { }

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode { SrcAtop }
	}

	public class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { }
	}

	public static class ImageDecoder
	{
		public class Source : Java.Lang.Object { internal Resources Resources; internal int Id; }
		public static Source CreateSource(Resources resources, int id) => new Source { Resources = resources, Id = id };
		public static Drawables.Drawable DecodeDrawable(Source source) => new Drawables.BitmapDrawable(source.Resources, Bitmap.FromResource(source.Resources, source.Id));
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public void SetColorFilter(ColorFilter filter) { }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Resources resources, Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes { TextFlagNoSuggestions = 0x80000 }

	public class TextPaint : Android.Graphics.Paint { }

	public abstract class Layout : Java.Lang.Object
	{
		public enum Alignment { AlignCenter }
	}

	/// <summary>Lays text out line by line: its height is the line count times 1.2 em.</summary>
	public class StaticLayout : Layout
	{
		readonly string _text;
		readonly TextPaint _paint;
		public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd, bool includePad)
		{
			_text = source;
			_paint = paint;
		}
		public int LineCount => _text.Split('\n').Length;
		public int Height => (int)Math.Ceiling(LineCount * _paint.TextSize * 1.2f);
		public void Draw(Android.Graphics.Canvas canvas) => canvas.DrawText(_text.Replace("\n", " / "));
	}
}
