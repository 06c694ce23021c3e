/*
 * Polls one device's locations every ten seconds through the base loader loop. Each round opens a
 * service for the signed-in user and disposes it after the call.
 */
using System;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Polls the route of one device.
	/// </summary>
	public class DeviceLocationLoader : DataLoader<DeviceLocation[]>
	{
		public const double IntervalInSeconds = 10d;

		private readonly string _deviceSerialNumber;

		public DeviceLocationLoader(string deviceSerialNumber) : base(TimeSpan.FromSeconds(IntervalInSeconds))
		{
			_deviceSerialNumber = deviceSerialNumber;
		}

		protected override async Task<DeviceLocation[]> LoadAsync()
		{
			// App.User is read anew each round, so after a sign-out the round fails with 401 and
			// is logged by the loop, which keeps running.
			using (var api = new ApiService(App.User))
				return await api.GetDeviceLocationsAsync(_deviceSerialNumber).ConfigureAwait(false);
		}
	}
}
