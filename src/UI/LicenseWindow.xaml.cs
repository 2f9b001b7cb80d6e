/*
 * Modal dialog that asks for a license key, validates it through LicenseService and, on
 * acceptance, exposes it through LicenseKey and closes with DialogResult true. The constructor
 * fills every label from localized strings and pre-fills a key passed in. OnActivate trims the
 * entry, disables input while the asynchronous check runs, and turns any thrown exception into a
 * NetworkErrorNoCache result so all outcomes reach the same branching. Granted or GrantedOffline
 * accepts the key; TrialAlreadyUsed hands off to OfertaDeEncerrarTeste; any other status shows its
 * message and keeps the dialog open.
 */
using AutoDimension.Core;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace AutoDimension.UI
{
    public partial class LicenseWindow : Window
    {
        public string LicenseKey { get; private set; }

        public LicenseWindow(string initialKey)
        {
            InitializeComponent();
            IconeDaJanela.Aplicar(this);
            Title = Strings.Get("license.windowTitle");
            TextHeader.Text = Strings.Get("license.header");
            TextDescription.Text = Strings.Get("license.description");
            LabelKey.Text = Strings.Get("license.label.key");
            LinkSubscribe.Text = Strings.Get("license.linkSubscribe");
            ButtonCancel.Content = Strings.Get("license.button.cancel");
            ButtonActivate.Content = Strings.Get("license.button.activate");
            if (!string.IsNullOrWhiteSpace(initialKey))
                TextLicenseKey.Text = initialKey;
            // Focus is set on Loaded because the text box cannot take focus before the window is
            // shown.
            Loaded += (s, e) => TextLicenseKey.Focus();
        }

        private async void OnActivate(object sender, RoutedEventArgs e)
        {
            // The trimmed text is both checked and stored, so surrounding spaces never reach
            // LicenseService or LicenseKey.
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
                // Mapping the exception to a result means the handler never throws, and
                // SetBusy(false) below always re-enables input.
                result = new LicenseCheckResult(LicenseStatus.NetworkErrorNoCache, Strings.Get("license.error.unexpected", ex.Message));
            }
            SetBusy(false);

            if (result.Status == LicenseStatus.Granted || result.Status == LicenseStatus.GrantedOffline)
            {
                // LicenseKey is set only on acceptance; when the dialog is cancelled or closed it
                // stays null.
                LicenseKey = key;
                DialogResult = true;
                return;
            }

            // Teste já usado: oferece encerrar o teste agora; se a licença ficar
            // ativa em seguida, a chave digitada é aceita.
            if (result.Status == LicenseStatus.TrialAlreadyUsed)
            {
                // Mostrar returns true only when a later check grants the license; otherwise the
                // status line shows the awaiting-billing text and the dialog stays open.
                if (OfertaDeEncerrarTeste.Mostrar(this, key, result))
                {
                    LicenseKey = key;
                    DialogResult = true;
                    return;
                }
                TextStatus.Text = Strings.Get("teste.aguardandoCobranca");
                return;
            }

            // For any other status the check's message is shown and the key is selected so it can
            // be retyped at once.
            TextStatus.Text = result.Message;
            TextLicenseKey.SelectAll();
            TextLicenseKey.Focus();
        }

        private void SetBusy(bool busy)
        {
            ProgressChecking.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            ButtonActivate.IsEnabled = !busy;
            TextLicenseKey.IsEnabled = !busy;
            if (busy)
                TextStatus.Text = string.Empty;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        // Abre o link de assinatura no navegador padrão do sistema. Falha silenciosa
        // se não houver navegador registrado.
        private void OnSubscribeClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // UseShellExecute must be true so the link opens through the shell's default
                // handler instead of being run as a program.
                Process.Start(new ProcessStartInfo(LicenseService.SalesUrl) { UseShellExecute = true });
            }
            catch { }
        }
    }
}
