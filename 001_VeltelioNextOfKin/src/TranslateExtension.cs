/*
 * A XAML markup extension that returns the AppResources string whose key is Text, localized to
 * GlobalizationService.CurrentCulture. Text can be given as the extension's content.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			return AppResources.ResourceManager.GetString(Text, GlobalizationService.CurrentCulture);
		}
	}
}
