using AutoDimension.Core;
using Autodesk.Revit.UI;
using System.Threading;

namespace AutoDimension.UI
{
    /// <summary>
    /// Diálogo de quitação: quem está em TrialAlreadyUsed pode encerrar o teste
    /// na hora e seguir com a licença.
    /// </summary>
    internal static class OfertaDeEncerrarTeste
    {
        /// <returns>true se a licença está ativa no fim: o caller continua a sessão.</returns>
        internal static bool Mostrar(System.Windows.Window dono, string chave, LicenseCheckResult oferta)
        {
            // Titulo may be null, and the caption then falls back to the product name.
            TaskDialog dialog = new TaskDialog(oferta.Titulo ?? "Nivela AutoDimension")
            {
                MainInstruction = oferta.Titulo,
                MainContent = oferta.Message,
                CommonButtons = TaskDialogCommonButtons.Close,
                DefaultButton = TaskDialogResult.Close
            };
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, oferta.BotaoAceitar);
            if (dialog.Show() != TaskDialogResult.CommandLink1)
                return false;

            // This blocks the calling UI thread until the server answers. TaskDialog calls are
            // made on that same thread.
            if (!LicenseService.EncerrarTesteAsync(chave).GetAwaiter().GetResult())
            {
                TaskDialog.Show("Nivela AutoDimension", Strings.Get("teste.falhouAoEncerrar"));
                return false;
            }

            // a licença pode levar alguns instantes para ficar ativa: checa de novo
            // em um giro curto e limitado (seis tentativas)
            for (int tentativa = 0; tentativa < 6; tentativa++)
            {
                // Six tries spaced 1.5 s apart give up to about 9 s of waiting, with the window
                // unresponsive meanwhile.
                Thread.Sleep(1500);
                LicenseCheckResult resultado = LicenseService.CheckLicenseAsync(chave).GetAwaiter().GetResult();
                if (resultado.Status == LicenseStatus.Granted || resultado.Status == LicenseStatus.GrantedOffline)
                    return true;
            }

            TaskDialog.Show("Nivela AutoDimension", Strings.Get("teste.encerradoAguardando"));
            return false;
        }
    }
}
