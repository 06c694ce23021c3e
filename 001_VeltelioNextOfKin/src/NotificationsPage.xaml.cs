/*
 * Binds a notifications list to its own NotificationsViewModel, which runs only while the page is
 * on screen. Each non-null list selection goes to the view model's command. LocalTimeConverter
 * turns DateTime values into short local date-time text in the app's culture.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage, IPage
    {
        private readonly NotificationsViewModel _viewModel;

        public NotificationsPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new NotificationsViewModel();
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

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The view model clears the selection when done, which raises this with null.
            if (e.SelectedItem != null)
                _viewModel.SelectedItemChangedCommand.Execute(null);
        }
    }

    /// <summary>
    /// Shows a UTC time as local time in the app's language.
    /// </summary>
    public class LocalTimeConverter : IValueConverter
    {
        /// <summary>
        /// Any value that is not a DateTime passes through unchanged. The "g" format gives the
        /// short date and short time pattern of GlobalizationService.CurrentCulture, not of the
        /// culture Forms passes in.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTime time ? time.ToLocalTime().ToString("g", GlobalizationService.CurrentCulture) : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
