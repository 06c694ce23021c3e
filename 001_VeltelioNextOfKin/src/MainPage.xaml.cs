/*
 * Shows a flyout shell whose menu sends integer page ids; each id builds a new detail page inside
 * a navigation page and closes the flyout. Id 100 signs out instead and returns to login.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : FlyoutPage, IPage
    {
        public MainPage()
        {
            InitializeComponent();
            MainMenu.MenuItemClicked += OnMenuItemClicked;
            Current = this;

            PushNotificationService.RegisterForPushNotifications();
        }

        public static MainPage Current { get; private set; }

        /// <summary>
        /// Runs the parameterless constructor first, so the menu handler, Current and push
        /// registration exist before the first detail page is chosen.
        /// </summary>
        public MainPage(int pageId) : this()
        {
            ChangeDetail(pageId);
        }

        private void OnMenuItemClicked(object sender, int pageId)
        {
            ChangeDetail(pageId);
        }

        private void ChangeDetail(int pageId)
        {
            Page page = null;
            switch (pageId)
            {
                case 0: page = new DevicesPage(); break;
                case 1: page = new SettingsPage(); break;
                case 2: page = new PrivacyPolicyPage(); break;
                case 3: page = new NotificationsPage(); break;
                case 4: page = new ConsolePage(); break;
                case 100:
                    // Sign-out runs off the UI thread. Only the switch to the login page is sent
                    // back to the main thread.
                    Task.Run(async () =>
                    {
                        await AuthenticationManager.SignOutAsync().ConfigureAwait(false);

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            App.Current.SetLoginAsMainPage();
                        });
                    });

                    return;
            }

            // An id with no case leaves the current detail page unchanged.
            if (page != null)
            {
                Detail = new NavigationPage(page);
                IsPresented = false;
            }
        }

        public void Start()
        {
            // Start and Stop go to whichever detail page is showing.
            Detail.Start();
        }

        public void Stop()
        {
            Detail.Stop();
        }
    }
}
