using System;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Polls the signed-in user's devices.
	/// </summary>
	public class DeviceLoader : DataLoader<Device[]>
	{
		public const double IntervalInSeconds = 10d;

		public DeviceLoader() : base(TimeSpan.FromSeconds(IntervalInSeconds))
		{
		}

		/// <summary>
		/// The last loaded device list, shared by the pages; null until one is loaded.
		/// </summary>
		public static Device[] Devices { get; set; }

		protected override async Task<Device[]> LoadAsync()
		{
			using (var api = new ApiService(App.User))
				return await api.GetDevicesAsync().ConfigureAwait(false);
		}
	}
}
