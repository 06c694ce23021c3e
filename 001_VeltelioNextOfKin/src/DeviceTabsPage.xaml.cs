/*
 * Builds the tabs once, in the constructor, from a device view model whose allowance must already
 * be loaded. Start and Stop are passed on only to the selected tab.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    /// <summary>
    /// One device: tracking, alert rules (when the allowance lets the user schedule) and event log.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTabsPage : TabbedPage, IPage
    {
        public DeviceTabsPage(DeviceViewModel viewModel)
        {
            InitializeComponent();
            var device = viewModel.Model;
            Title = device.Name;
            Children.Add(new TrackingPage(viewModel) { Title = AppResources.Tracking });
            // ScheduleAllowed is read here, so AllowanceModel must not be null;
            // App.NavigateToDeviceTabsPage sets it before creating this page.
            if (viewModel.AllowanceModel.ScheduleAllowed)
                Children.Add(new AlertsPage(new AlertsViewModel(device.Id, device.SerialNumber), device.SerialNumber) { Title = AppResources.Alerts });
            Children.Add(new LogsPage(new LogsViewModel(device.SerialNumber)) { Title = AppResources.Logs });
        }

        /// <summary>
        /// Only the selected child is started or stopped; the null check covers the time before any
        /// tab is selected.
        /// </summary>
        public void Start() => CurrentPage?.Start();

        public void Stop() => CurrentPage?.Stop();
    }
}
