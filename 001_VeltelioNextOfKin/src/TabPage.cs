/*
 * An empty ContentPage subclass with no behaviour of its own.
 */
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	public class TabPage : ContentPage
	{
		public TabPage()
		{
		}
	}
}
