/*
 * Lists a device's alert rules and opens the rule editor, either for a tapped rule or for a new
 * one built with the device's serial number. Both editors get this page's view model, so they can
 * refresh or delete through it. The view model polls only while the page is on screen: appearing
 * starts it and disappearing stops it. The tab host can also call Start and Stop directly.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertsPage : TabPage, IPage
    {
        private readonly AlertsViewModel _viewModel;
        private readonly string _deviceSerialNumber;

        /// <summary>
        /// The serial number is the device's, for new rules (the view model keeps its own private).
        /// </summary>
        public AlertsPage(AlertsViewModel viewModel, string deviceSerialNumber = null)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
            _deviceSerialNumber = deviceSerialNumber;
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
            // Only rows holding an AlertViewModel open the editor; the selection is cleared first
            // so the same row can be tapped again.
            if (e.Item is AlertViewModel alert)
                await Navigation.PushAsync(new AlertPage(alert, _viewModel));
        }

        private async void OnAddClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AlertPage(new AlertViewModel(_deviceSerialNumber), _viewModel));
        }
    }
}
