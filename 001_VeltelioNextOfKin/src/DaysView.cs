/*
 * Shows a horizontal row of small labels, one for each shortest weekday name from
 * GlobalizationService. Label i gets the accent colour when Days[i] is true and gray otherwise.
 * Setting Days, directly or through a binding, recolours the labels. Both colours are read from
 * the application resources when the type is first used.
 */
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	public class DaysView : ContentView
	{
		public static readonly BindableProperty DaysProperty = BindableProperty.Create("Days", typeof(bool[]), typeof(DaysView), propertyChanged: DaysPropertyChanged);

		private static readonly Color AccentColor = (Color)Application.Current.Resources["AccentColor"];

		private static readonly Color GrayColor = (Color)Application.Current.Resources["GrayColor"];

		public DaysView()
		{
            var layout = new StackLayout()
            {
                Spacing = 3,
                Orientation = StackOrientation.Horizontal
            };
			var weekDays = GlobalizationService.ShortestDayNames;
			for (int i = 0; i < weekDays.Length; i++)
			{
				var day = new Label() {
					Text = weekDays[i],
					FontSize = 10,
					TextColor = GrayColor
				};
                layout.Children.Add(day);
			}
            Content = layout;
		}

		public bool[] Days
		{
			get
			{
				return (bool[])GetValue(DaysProperty);
			}
			set
			{
				SetValue(DaysProperty, value);
				SetLabelColors();
                OnPropertyChanged();
			}
		}

		/// <summary>
		/// Routes binding updates through the Days setter, so they recolour the labels too.
		/// </summary>
		private static void DaysPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			((DaysView)bindable).Days = (bool[])newValue;
		}

		private void SetLabelColors()
		{
			var index = 0;
			// Walks the labels in the order they were created, so Days needs at least as many
			// entries as there are day names.
			foreach (Label label in ((StackLayout)Content).Children)
			{
				if (Days[index])
				{
					label.TextColor = AccentColor;
				}
				else
				{
					label.TextColor = GrayColor;
				}
				index++;
			}
		}
	}
}
