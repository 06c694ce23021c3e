/*
 * Loads the event log of one device, given by serial number, through a short-lived ApiService and
 * passes the default thread culture name. Each entry is wrapped in a LogViewModel, and a null
 * response yields an empty array.
 */
using Veltelio.NextOfKin.Enums;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
	public class LogsViewModel : BaseListViewModel<LogViewModel>
	{
		private readonly string _deviceSerialNumber;

		public LogsViewModel(string deviceSerialNumber)
		{
			_deviceSerialNumber = deviceSerialNumber;
		}

		protected override async Task<LogViewModel[]> GetItemsAsync()
		{
			var logViewModelList = new List<LogViewModel>();
			DeviceEventLog[] logs;
			using (var api = new ApiService(App.User))
				logs = await api.GetDeviceEventLogsAsync(_deviceSerialNumber, CultureInfo.DefaultThreadCurrentCulture.ToString()).ConfigureAwait(false);
			if (logs != null)
				foreach (var log in logs)
					logViewModelList.Add(new LogViewModel(log));
			return logViewModelList.ToArray();
		}
	}
}
