/*
 * Lists push notifications for the current user. When one is selected, it marks that notification
 * as read and opens the device tabs page for its device.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	public class NotificationsViewModel : BaseListViewModel<NotificationViewModel>
	{
		private NotificationViewModel _selectedItem;
		private bool _selectedItemIsBusy;
		private ICommand _selectedItemChangedCommand;

		public NotificationsViewModel()
		{
			SelectedItemChangedCommand = new Command(async () => await MarkSelectedItemAsReadAsync().ConfigureAwait(false));
		}

		public NotificationViewModel SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (object.Equals(_selectedItem, value))
					return;
				_selectedItem = value;
				OnPropertyChanged();
			}
		}

		public bool SelectedItemIsBusy
		{
			get => _selectedItemIsBusy;
			set
			{
				if (_selectedItemIsBusy == value)
					return;
				_selectedItemIsBusy = value;
				OnPropertyChanged();
			}
		}

		public ICommand SelectedItemChangedCommand
		{
			get => _selectedItemChangedCommand;
			private set
			{
				if (object.Equals(_selectedItemChangedCommand, value))
					return;
				_selectedItemChangedCommand = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// A null response from the API yields an empty list rather than an error.
		/// </summary>
		protected override async Task<NotificationViewModel[]> GetItemsAsync()
		{
			var notificationViewModelList = new System.Collections.Generic.List<NotificationViewModel>();
			Notification[] notifications;
			using (var api = new ApiService(App.User))
				notifications = await api.GetPushNotificationsAsync().ConfigureAwait(false);
			if (notifications != null)
				foreach (var notification in notifications)
					notificationViewModelList.Add(new NotificationViewModel(notification));
			return notificationViewModelList.ToArray();
		}

		/// <summary>
		/// SelectedItemIsBusy blocks reentry while a selection is being processed. The read flag is
		/// set before the request and restored if the request fails, and navigation happens either
		/// way. Clearing SelectedItem afterwards lets the same notification be selected again.
		/// </summary>
		public async Task MarkSelectedItemAsReadAsync()
		{
			if (SelectedItemIsBusy || SelectedItem == null)
				return;

			SelectedItemIsBusy = true;
			if (!SelectedItem.IsRead)
			{
				SelectedItem.IsRead = true;
				try
				{
					await ApiService.MarkPushNotificationAsReadAsync(SelectedItem.Model.NotificationId, true).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					SelectedItem.IsRead = false;
					DisplayError(ex);
				}
			}
			await App.Current.NavigateToDeviceTabsPage(SelectedItem.Model.DeviceSerialNumber).ConfigureAwait(false);
			SelectedItem = null;
			SelectedItemIsBusy = false;
		}
	}
}
