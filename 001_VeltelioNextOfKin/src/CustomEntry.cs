using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Entry with an icon that the platform renderer draws before the text.
	/// </summary>
	public class CustomEntry : Entry
	{
		public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(FileImageSource), typeof(CustomEntry));

		public FileImageSource Image
		{
			get => (FileImageSource)GetValue(ImageProperty);
			set => SetValue(ImageProperty, value);
		}
	}
}
