using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    /// <summary>
    /// With accept (first sign-in) the policy must be accepted to go on; from the menu it is only
    /// shown.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPage : ContentPage
    {
        public PrivacyPolicyPage(bool accept = false)
        {
            InitializeComponent();
            AcceptButton.IsVisible = accept;
        }

        private void OnAcceptClicked(object sender, EventArgs e)
        {
            var settings = App.UserSettings ?? new UserSettings();
            settings.PrivacyPolicyAccepted = true;
            UserSettingsManager.StoreSettings(settings);
            App.UserSettings = settings;
            App.Current.SetMainPage();
        }
    }
}
