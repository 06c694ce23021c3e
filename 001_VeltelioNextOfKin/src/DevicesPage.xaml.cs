/*
 * Lists the user's devices through a view model that polls while the page is visible, and opens
 * the map page. A tapped row hands only its serial number to App.NavigateToDeviceTabsPage. That
 * method looks up the device and its allowance itself and pushes the tabs onto the main page's
 * navigation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicesPage : ContentPage, IPage
    {
        private readonly DevicesViewModel _viewModel;

        public DevicesPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new DevicesViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Start();
        }

        protected override void OnDisappearing()
        {
            Stop();
            base.OnDisappearing();
        }

        public void Start() => _viewModel.Start();

        public void Stop() => _viewModel.Stop();

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // The selection is cleared so the same row can be tapped again; only rows holding a
            // DeviceViewModel navigate.
            if (e.Item is DeviceViewModel device)
                await App.Current.NavigateToDeviceTabsPage(device.Model.SerialNumber);
        }

        private async void OnMapClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MapPage());
        }
    }
}
