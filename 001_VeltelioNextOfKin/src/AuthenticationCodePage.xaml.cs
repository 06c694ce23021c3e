/*
 * Shows the authentication code screen bound to the view model it is given; the page adds no logic
 * of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationCodePage : ContentPage
    {
        public AuthenticationCodePage(AuthenticationCodeViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
