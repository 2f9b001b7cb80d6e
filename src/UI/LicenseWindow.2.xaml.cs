/*
 * Modal dialog that takes a license key, checks it through LicenseService and, on a granted
 * result, closes with DialogResult true and exposes the trimmed key. All visible text is filled
 * from Strings lookups in the constructor. Activation disables input while the asynchronous check
 * runs and converts any exception into a network-error result. Online and offline grants are both
 * accepted; any other status shows the result's message and reselects the key for editing.
 */
using System;
using System.Windows;
using AutoDimension.Core;

namespace AutoDimension.UI
{
    /// <summary>
    /// Janela modal de ativação da licença.
    /// </summary>
    public partial class LicenseWindow : Window
    {
        /// <summary>
        /// Set only on a granted check, so it stays null after cancel or failure.
        /// </summary>
        public string LicenseKey { get; private set; }

        public LicenseWindow(string initialKey)
        {
            InitializeComponent();
            Title = Strings.Get("license.windowTitle");
            TextHeader.Text = Strings.Get("license.header");
            TextDescription.Text = Strings.Get("license.description");
            LabelKey.Text = Strings.Get("license.label.key");
            LinkSubscribe.Text = Strings.Get("license.linkSubscribe");
            ButtonCancel.Content = Strings.Get("license.button.cancel");
            ButtonActivate.Content = Strings.Get("license.button.activate");

            if (!string.IsNullOrWhiteSpace(initialKey)) TextLicenseKey.Text = initialKey;

            // Focus is deferred to Loaded because the text box cannot take keyboard focus before
            // the window is shown.
            Loaded += (s, e) => TextLicenseKey.Focus();
        }

        private async void OnActivate(object sender, RoutedEventArgs e)
        {
            string key = TextLicenseKey.Text.Trim();
            if (string.IsNullOrEmpty(key))
            {
                TextStatus.Text = Strings.Get("license.error.emptyKey");
                TextLicenseKey.Focus();
                return;
            }

            SetBusy(true);
            LicenseCheckResult result;
            try
            {
                result = await LicenseService.CheckLicenseAsync(key);
            }
            catch (Exception ex)
            {
                result = new LicenseCheckResult(LicenseStatus.NetworkErrorNoCache,
                    Strings.Get("license.error.unexpected", ex.Message));
            }
            // Reached after both a returned and a caught result, so controls are always re-enabled
            // before the outcome is handled.
            SetBusy(false);

            if (result.Status == LicenseStatus.Granted ||
                result.Status == LicenseStatus.GrantedOffline)
            {
                LicenseKey = key;
                // Assigning DialogResult closes the modal window and makes ShowDialog return this
                // value.
                DialogResult = true;
                return;
            }

            TextStatus.Text = result.Message;
            TextLicenseKey.SelectAll();
            TextLicenseKey.Focus();
        }

        private void SetBusy(bool busy)
        {
            ProgressChecking.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            ButtonActivate.IsEnabled = !busy;
            TextLicenseKey.IsEnabled = !busy;
            // Clearing the status on entering the busy state drops any earlier error; leaving it
            // keeps the new message.
            if (busy) TextStatus.Text = string.Empty;
        }

        private void OnCancel(object sender, RoutedEventArgs e) { DialogResult = false; }

        /// <summary>
        /// Opens the subscription page through the shell; any launch failure is swallowed.
        /// </summary>
        private void OnSubscribeClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    "https://checkout.example/subscribe")
                { UseShellExecute = true });
            }
            catch { }
        }
    }
}
