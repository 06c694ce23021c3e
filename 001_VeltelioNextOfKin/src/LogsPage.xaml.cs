/*
 * A tab page bound to a supplied LogsViewModel that starts the view model on appearing and stops
 * it on disappearing. Start and Stop also serve IPage callers such as PageExtensions.
 */
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsPage : TabPage, IPage
    {
        private readonly LogsViewModel _viewModel;

        public LogsPage(LogsViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = _viewModel = viewModel;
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
    }
}
