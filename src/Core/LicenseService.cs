using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AutoDimension.Core;

/// <summary>
/// Licença: a chave é conferida no servidor de licenças (HTTP, JSON) e, concedida, fica gravada
/// neste computador com um cache da concessão. Sem conexão, vale o cache de uma concessão online
/// recente (<see cref="LicenseStatus.GrantedOffline"/>); sem cache, nada passa.
/// O endereço do servidor é o padrão ou o da variável de ambiente BRABEVO_LICENSE_SERVER.
/// </summary>
public static class LicenseService
{
    private const string DefaultServer = "https://licencas.example";
    public const string ServerSetting = "BRABEVO_LICENSE_SERVER";
    public const string SalesUrl = "https://checkout.example/subscribe";

    /// <summary>Quanto tempo uma concessão online vale sem conexão.</summary>
    private static readonly TimeSpan OfflineGrace = TimeSpan.FromDays(7);

    private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    private static string DataDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brabevo", "AutoDimension");
    private static string KeyFile => Path.Combine(DataDir, "license.key");
    private static string CacheFile => Path.Combine(DataDir, "license.cache");

    /// <summary>Versão do Revit, informada na partida e enviada ao servidor.</summary>
    public static string RevitVersion { get; set; } = "";

    private static string Server =>
        (Environment.GetEnvironmentVariable(ServerSetting) is { Length: > 0 } s ? s : DefaultServer).TrimEnd('/');

    /// <summary>Identificador deste computador (hash do nome da máquina e do usuário).</summary>
    private static string DeviceId => Convert.ToHexString(SHA256.HashData(
        Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName)))[..16];

    /// <summary>A chave gravada neste computador, ou null.</summary>
    public static string StoredKey => File.Exists(KeyFile) ? File.ReadAllText(KeyFile).Trim() is { Length: > 0 } k ? k : null : null;

    private static async Task<JsonElement> PostAsync(string path, object body)
    {
        using var resposta = await Http.PostAsJsonAsync(Server + path, body).ConfigureAwait(false);
        return await resposta.Content.ReadFromJsonAsync<JsonElement>().ConfigureAwait(false);
    }

    /// <summary>Servidor fora do ar, lento demais ou resposta que não é JSON.</summary>
    private static bool SemResposta(Exception ex) => ex is HttpRequestException || ex is TaskCanceledException || ex is JsonException;

    private static bool Aceitou(JsonElement e) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty("ok", out var ok) && ok.ValueKind == JsonValueKind.True;

    private static string Texto(JsonElement e, string nome) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(nome, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    public static async Task<LicenseCheckResult> CheckLicenseAsync(string key)
    {
        JsonElement resposta;
        try
        {
            resposta = await PostAsync("/v1/license/check", new { key, device = DeviceId, revit = RevitVersion }).ConfigureAwait(false);
        }
        catch (Exception ex) when (SemResposta(ex))
        {
            return Offline(key);
        }

        string mensagem = Texto(resposta, "message");
        switch (Texto(resposta, "status"))
        {
            case "granted":
                Directory.CreateDirectory(DataDir);
                File.WriteAllText(KeyFile, key);
                File.WriteAllText(CacheFile, key + "\n" + DeviceId + "\n" + DateTime.UtcNow.ToString("o"));
                return new LicenseCheckResult(LicenseStatus.Granted, mensagem ?? Strings.Get("license.active"));
            case "device_limit":
                return new LicenseCheckResult(LicenseStatus.DeviceLimitReached, mensagem ?? Strings.Get("license.inactive"));
            case "inactive":
                return new LicenseCheckResult(LicenseStatus.SubscriptionInactive, mensagem ?? Strings.Get("license.inactive"));
            case "trial_used":
                return new LicenseCheckResult(LicenseStatus.TrialAlreadyUsed, mensagem ?? Strings.Get("teste.aguardandoCobranca"))
                {
                    Titulo = Texto(resposta, "title"),
                    BotaoAceitar = Texto(resposta, "acceptButton"),
                };
            default:
                return new LicenseCheckResult(LicenseStatus.InvalidKey, mensagem ?? Strings.Get("license.notFound"));
        }
    }

    /// <summary>Sem servidor: só o cache de uma concessão online desta chave, neste computador, recente.</summary>
    private static LicenseCheckResult Offline(string key)
    {
        try
        {
            var linhas = File.Exists(CacheFile) ? File.ReadAllLines(CacheFile) : Array.Empty<string>();
            if (linhas.Length == 3 && linhas[0] == key && linhas[1] == DeviceId
                && DateTime.TryParse(linhas[2], null, System.Globalization.DateTimeStyles.RoundtripKind, out var quando)
                && DateTime.UtcNow - quando < OfflineGrace)
                return new LicenseCheckResult(LicenseStatus.GrantedOffline, Strings.Get("license.offline"));
        }
        catch (IOException) { }
        return new LicenseCheckResult(LicenseStatus.NetworkErrorNoCache, Strings.Get("license.networkError"));
    }

    /// <summary>Pede ao servidor que encerre o teste da chave agora (e cobre); true se aceitou.</summary>
    public static async Task<bool> EncerrarTesteAsync(string key)
    {
        try
        {
            return Aceitou(await PostAsync("/v1/trial/end", new { key, device = DeviceId }).ConfigureAwait(false));
        }
        catch (Exception ex) when (SemResposta(ex))
        {
            return false;
        }
    }

    /// <summary>
    /// Desconecta este computador (e a chave gravada, se houver): o servidor libera a vaga e, só
    /// então, a chave e o cache são apagados daqui. Devolve null quando deu certo, ou o motivo.
    /// </summary>
    public static async Task<string> DisconnectAsync()
    {
        string key = StoredKey;
        try
        {
            var resposta = await PostAsync("/v1/device/disconnect", new { key, device = DeviceId }).ConfigureAwait(false);
            if (!Aceitou(resposta))
                return Texto(resposta, "message") ?? Strings.Get("license.notFound");
        }
        catch (Exception ex) when (SemResposta(ex))
        {
            return Strings.Get("license.networkError");
        }
        File.Delete(KeyFile);
        File.Delete(CacheFile);
        return null;
    }
}
