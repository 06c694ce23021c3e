/*
 * Shows the devices that DeviceLoader reports. The loader calls OnDevicesUpdated with new data,
 * which is copied to the static DeviceLoader.Devices and then read by GetItemsAsync during a
 * refresh, which wraps each device in a DeviceViewModel.
 */
using Veltelio.NextOfKin;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
    public class DevicesViewModel : BaseListViewModel<DeviceViewModel>
    {

        private DeviceLoader _deviceLoader;

        /// <summary>
        /// Declared async void because it is an event handler; RefreshAsync catches errors from
        /// fetching itself.
        /// </summary>
        private async void OnDevicesUpdated(object sender, System.EventArgs e)
        {
            DeviceLoader.Devices = _deviceLoader.Data;
            await RefreshAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous; null devices give a null result, which RefreshAsync treats as keeping the
        /// current Items.
        /// </summary>
        protected override Task<DeviceViewModel[]> GetItemsAsync()
        {
            DeviceViewModel[] viewModels = null;

            var devices = DeviceLoader.Devices;
            if (devices != null)
            {
                var list = new List<DeviceViewModel>();
                foreach (var d in devices)
                {
                    list.Add(new DeviceViewModel(d));
                }
                viewModels = list.ToArray();
            }

            return Task.FromResult(viewModels);
        }

        /// <summary>
        /// Does not call base.Start, so no refresh runs until the loader's first update, and IsBusy
        /// stays on until that refresh clears it.
        /// </summary>
        public override void Start()
        {
            IsBusy = true;

            _deviceLoader = new DeviceLoader();
            Task.Run(async () =>
            {
                await _deviceLoader.StartLoadDataAsync(OnDevicesUpdated).ConfigureAwait(false);
            });
        }

        public override void Stop()
        {
            // Null when Stop runs before Start.
            if (_deviceLoader != null)
            {
                _deviceLoader.StopLoadData();
                _deviceLoader.Dispose();
            }

            base.Stop();
        }
    }
}
