using AutoDimension.Core;
using AutoDimension.UI;

namespace AutoDimension.App;

/// <summary>
/// Porta da licença, chamada primeiro pelos comandos que mudam o modelo (planta, fachada, linha):
/// a chave gravada é conferida; sem concessão, a janela de licença abre com ela, e o comando só
/// segue se a janela terminar numa concessão.
/// </summary>
internal static class LicenseGate
{
    /// <summary>A conferência da chave gravada, sem janela: sem chave, recusa sem ir ao servidor.</summary>
    internal static LicenseCheckResult Verificar()
    {
        string chave = LicenseService.StoredKey;
        if (chave == null) return new LicenseCheckResult(LicenseStatus.InvalidKey, Strings.Get("license.error.emptyKey"));
        return LicenseService.CheckLicenseAsync(chave).GetAwaiter().GetResult();
    }

    /// <summary>true quando o comando pode seguir.</summary>
    internal static bool Liberado()
    {
        if (Verificar().IsGranted) return true;
        var janela = new LicenseWindow(LicenseService.StoredKey);
        return janela.ShowDialog() == true;
    }
}
