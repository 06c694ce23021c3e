using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            var cultures = GlobalizationService.SupportedCultures;
            var current = GlobalizationService.CurrentCulture;
            var index = Array.FindIndex(cultures, x => x.Name == current.Name);
            LanguagePicker.ItemsSource = cultures;
            LanguagePicker.SelectedIndex = index > -1 ? index : Array.FindIndex(cultures, x => x.TwoLetterISOLanguageName == current.TwoLetterISOLanguageName);
            // Attached after the current language is shown, so only the user's choice reaches it.
            LanguagePicker.SelectedIndexChanged += OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            if (!(LanguagePicker.SelectedItem is CultureInfo culture) || culture.Name == GlobalizationService.CurrentCulture.Name)
                return;
            GlobalizationService.SetCurrentCulture(culture);
            var settings = App.UserSettings ?? new UserSettings();
            settings.CultureName = culture.Name;
            UserSettingsManager.StoreSettings(settings);
            App.UserSettings = settings;
            // A new main page takes the texts in the new language and opens on Settings (1) again.
            App.Current.MainPage = new MainPage(1);
        }
    }
}
