/*
 * Shows the lines that Logger keeps. They are re-rendered on the main thread whenever Logger
 * reports a change, but only while the page is visible or its host has started it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Veltelio.NextOfKin
{
    /// <summary>
    /// The kept log lines (debug mode), refreshed while the page is shown.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsolePage : ContentPage, IPage
    {
        public ConsolePage()
        {
            InitializeComponent();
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

        public void Start()
        {
            // Removing the handler before adding it keeps a repeated Start from subscribing twice.
            // The direct call then shows any lines logged while the page was stopped.
            Logger.LinesChanged -= OnLinesChanged;
            Logger.LinesChanged += OnLinesChanged;
            OnLinesChanged(null, EventArgs.Empty);
        }

        public void Stop()
        {
            Logger.LinesChanged -= OnLinesChanged;
        }

        private void OnLinesChanged(object sender, EventArgs e)
        {
            // Logger raises the event on whichever thread logged, so the label is set on the main
            // thread from a fresh snapshot of the lines.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => LinesLabel.Text = string.Join(Environment.NewLine, Logger.Lines));
        }
    }
}
