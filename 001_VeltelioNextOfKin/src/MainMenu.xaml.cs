/*
 * Drives a menu page. Each button turns its CommandParameter into an integer index and raises it
 * through MenuItemClicked. Every seventh logo tap flips the shared AppSettings debug flag, which
 * sets whether the console menu item shows.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : ContentPage
    {
        public MainMenuPage()
        {
            InitializeComponent();
            // The console entry and its separator follow the saved debug flag from the moment the
            // page is built.
            ConsoleMenuItemLayout.IsVisible = ConsoleMenuItemLayoutSeparator.IsVisible = AppSettings.IsDebugEnabled;
            LoadResources();
        }

        public event EventHandler<int> MenuItemClicked;

        void LoadResources()
        {
            this.VersionLabel.Text = AppResources.Version + " " + Xamarin.Essentials.AppInfo.VersionString;
        }

        void OnButtonClicked(object sender, EventArgs e)
        {
            var commandParameter = (sender as Button).CommandParameter;
            // Invariant culture parses a parameter such as "3" the same way under any device
            // locale.
            var index = Convert.ToInt32(commandParameter, CultureInfo.InvariantCulture);
            MenuItemClicked?.Invoke(sender, index);
        }

        private int _versionTapCount;

        void OnLogoTapped(object sender, EventArgs e)
        {
            _versionTapCount++;

            if (_versionTapCount == 7)
            {
                AppSettings.IsDebugEnabled = !AppSettings.IsDebugEnabled;
                // Resetting makes every seventh tap toggle, so taps 7 and 14 each flip the flag.
                _versionTapCount = 0;

                ConsoleMenuItemLayout.IsVisible = ConsoleMenuItemLayoutSeparator.IsVisible = AppSettings.IsDebugEnabled;

                if (!AppSettings.IsDebugEnabled && App.Current.CurrentPage is ConsolePage)
                {
                    // Turning debug off while the console page is showing raises index 0, so
                    // listeners can leave a page whose menu entry is now hidden.
                    MenuItemClicked?.Invoke(sender, 0);
                }
            }
        }
    }
}
