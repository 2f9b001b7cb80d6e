/*
 * Shows a read-only account dialog with the stored license key, four command links and a privacy
 * link in the footer. A chosen link either opens a web address through the shell or runs the
 * account switch. The switch asks for confirmation, disconnects through LicenseService and then
 * reports the failure text or a success message. The command returns Succeeded whichever button
 * ends the dialog.
 */
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AutoDimension.Core;

namespace AutoDimension.App;

/// <summary>
/// Minha conta: a chave em uso neste computador, os links da conta (assinatura, site, suporte,
/// privacidade) e a troca de conta, que desconecta este computador pelo <see cref="LicenseService"/>.
/// </summary>
[Transaction(TransactionMode.ReadOnly)]
public class AccountCommand : IExternalCommand
{
    private const string Titulo = "Brabevo AutoDimension";
    private const string ManageUrl = "https://suporte.example/conta";
    private const string SiteUrl = "https://brabevo.example";
    private const string SupportUrl = "https://suporte.example";
    private const string PrivacyUrl = "https://brabevo.example/privacidade";

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var dialogo = new TaskDialog(Titulo)
        {
            MainInstruction = Strings.Get("settings.account.key") + ": " + (LicenseService.StoredKey ?? Strings.Get("account.noKey")),
            FooterText = $"<a href=\"{PrivacyUrl}\">{Strings.Get("settings.privacy")}</a>",
            CommonButtons = TaskDialogCommonButtons.Close,
            DefaultButton = TaskDialogResult.Close,
        };
        dialogo.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, Strings.Get("account.manage"), Strings.Get("account.manageHint"));
        dialogo.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, Strings.Get("account.site"));
        dialogo.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, Strings.Get("account.support"));
        dialogo.AddCommandLink(TaskDialogCommandLinkId.CommandLink4, Strings.Get("settings.account.switch"));

        // Close or dismissing the dialog matches no case, so nothing further happens.
        switch (dialogo.Show())
        {
            case TaskDialogResult.CommandLink1: Abrir(ManageUrl); break;
            case TaskDialogResult.CommandLink2: Abrir(SiteUrl); break;
            case TaskDialogResult.CommandLink3: Abrir(SupportUrl); break;
            case TaskDialogResult.CommandLink4: TrocarDeConta(); break;
        }
        return Result.Succeeded;
    }

    /// <summary>Confirma e desconecta este computador da chave atual.</summary>
    internal static void TrocarDeConta()
    {
        if (TaskDialog.Show(Titulo, Strings.Get("settings.account.confirm"),
                TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No) != TaskDialogResult.Yes)
            return;
        // This blocks on the asynchronous disconnect. A null result means success, and any other
        // string is the failure text shown to the user instead of the done message.
        string falha = LicenseService.DisconnectAsync().GetAwaiter().GetResult();
        TaskDialog.Show(Titulo, falha ?? Strings.Get("settings.account.done"));
    }

    private static void Abrir(string url)
    {
        // UseShellExecute hands the address to the system's default handler. Any exception is
        // discarded, so a link that cannot open shows nothing and the command still succeeds.
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception) { }
    }
}
