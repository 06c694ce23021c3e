using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Property change notification shared by every view model.
	/// </summary>
	public abstract class BaseViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
