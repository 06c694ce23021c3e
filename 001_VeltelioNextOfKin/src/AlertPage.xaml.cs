using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    /// <summary>
    /// Edits one alert rule. Model properties raise no change events, so the bindings read them
    /// once and write the edits back into the model.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPage : ContentPage
    {
        private readonly AlertViewModel _viewModel;
        private readonly AlertsViewModel _alertsViewModel;

        public AlertPage(AlertViewModel viewModel, AlertsViewModel alertsViewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
            _alertsViewModel = alertsViewModel;
            // Only a rule that exists (on the server or kept disabled) can be deleted.
            DeleteButton.IsVisible = viewModel.Model.Id != 0;
        }

        private async void OnSaveClicked(object sender, EventArgs e)
        {
            // Monday first, like WarningOnDays and the model's flags below.
            var days = _viewModel.WarningOnDays;
            var toggles = new[] { Day1, Day2, Day3, Day4, Day5, Day6, Day7 };
            for (var i = 0; i < toggles.Length; i++)
                days[i] = toggles[i].IsToggled;
            var model = _viewModel.Model;
            model.WarningOnMonday = days[0];
            model.WarningOnTuesday = days[1];
            model.WarningOnWednesday = days[2];
            model.WarningOnThursday = days[3];
            model.WarningOnFriday = days[4];
            model.WarningOnSaturday = days[5];
            model.WarningOnSunday = days[6];

            if (!await _viewModel.UpdateAsync().ConfigureAwait(false))
                return;
            await _alertsViewModel.RefreshAsync().ConfigureAwait(false);
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
        }

        private async void OnDeleteClicked(object sender, EventArgs e)
        {
            if (!await DisplayAlert(string.Empty, AppResources.DoYouWantToDeleteRule, AppResources.Delete, AppResources.Cancel))
                return;
            await _alertsViewModel.DeleteAsync(_viewModel).ConfigureAwait(false);
            // A failed delete shows its error and keeps the editor open.
            if (_alertsViewModel.Items?.Contains(_viewModel) != true)
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
        }
    }
}
