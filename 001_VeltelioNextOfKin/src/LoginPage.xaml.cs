/*
 * Shows the login form bound to the view model it is given. Its host starts and stops that view
 * model, since the page has no appearing handlers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, IPage
    {
        private readonly LoginViewModel _viewModel;

        public LoginPage(LoginViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
        }

        public void Start() => _viewModel.Start();

        public void Stop() => _viewModel.Stop();
    }
}
