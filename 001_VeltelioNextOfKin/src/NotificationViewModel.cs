namespace Veltelio.NextOfKin
{
	public class NotificationViewModel : BaseViewModel
	{
		private bool _isRead;

		public NotificationViewModel(Notification model)
		{
			Model = model;
			_isRead = model.IsRead;
		}

		public Notification Model { get; private set; }

		/// <summary>
		/// Kept in step with the model, so the list shows the change at once.
		/// </summary>
		public bool IsRead
		{
			get => _isRead;
			set
			{
				if (_isRead == value)
					return;
				_isRead = Model.IsRead = value;
				OnPropertyChanged();
			}
		}
	}
}
