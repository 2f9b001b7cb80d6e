/*
 * Asks a release feed for a small JSON description of the latest version and returns it only when
 * that version is newer than the one installed. Every other outcome returns null, including
 * network failures, bad JSON and unparsable versions. The feed address comes from an environment
 * setting when that setting is non-empty, and otherwise from the built-in address. Each check
 * writes one status line to a log file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace AutoDimension.Core;

public sealed class UpdateInfo
{
    [JsonPropertyName("version")] public string Version { get; set; }
    [JsonPropertyName("download")] public string Download { get; set; }
    [JsonPropertyName("minimumRevit")] public string MinimumRevit { get; set; }
}

public static class UpdateChecker
{
    private const string LatestUrl = "https://plugin-updates.example/downloads/latest.json";
    /// <summary>Setting (environment variable) that points the feed elsewhere, such as this machine.</summary>
    public const string FeedSetting = "BRABEVO_UPDATE_FEED";
    /// <summary>
    /// Shared client with a 4-second timeout. A slow or unreachable feed raises an exception that
    /// the catch below turns into null.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(4) };
    private static readonly string LogFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Brabevo", "AutoDimension", "update-check.log");

    public static async Task<UpdateInfo> CheckAsync(Version installedVersion)
    {
        try
        {
            string json = await Http.GetStringAsync(
                Environment.GetEnvironmentVariable(FeedSetting) is { Length: > 0 } feed ? feed : LatestUrl).ConfigureAwait(false);
            UpdateInfo info = JsonSerializer.Deserialize<UpdateInfo>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            if (info is null || string.IsNullOrWhiteSpace(info.Version))
            {
                WriteLog("JSON sem campo 'version' válido: " + json);
                return null;
            }

            // Version.TryParse needs two to four numeric parts, so "1.2.3" parses, while "v1.2.3"
            // or "1" is logged and ignored.
            if (!Version.TryParse(info.Version, out Version latest))
            {
                WriteLog($"Não consegui interpretar a versão recebida: '{info.Version}'");
                return null;
            }

            WriteLog($"ok — instalada={installedVersion}, publicada={latest}, {(latest > installedVersion ? "há atualização" : "já está atualizado")}");
            return latest > installedVersion ? info : null;
        }
        catch (Exception ex)
        {
            WriteLog(ex.GetType().Name + ": " + ex.Message);
            return null;
        }
    }

    private static void WriteLog(string message)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            // The file is overwritten on every write, so it only ever holds the most recent
            // check's line. Any failure while logging is swallowed, so logging can never break the
            // check.
            File.WriteAllText(LogFile, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}\n");
        }
        catch { }
    }
}
