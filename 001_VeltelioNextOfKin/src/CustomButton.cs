using System.Windows.Input;
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Button that also reports a long press, which the platform renderer detects.
	/// </summary>
	public class CustomButton : Button
	{
		public static readonly BindableProperty LongPressedCommandProperty = BindableProperty.Create(nameof(LongPressedCommand), typeof(ICommand), typeof(CustomButton));

		public ICommand LongPressedCommand
		{
			get => (ICommand)GetValue(LongPressedCommandProperty);
			set => SetValue(LongPressedCommandProperty, value);
		}

		public void OnLongPressed()
		{
			if (LongPressedCommand?.CanExecute(null) == true)
				LongPressedCommand.Execute(null);
		}
	}
}
