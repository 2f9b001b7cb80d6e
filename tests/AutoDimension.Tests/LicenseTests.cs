using System.Net;
using System.Net.Sockets;
using AutoDimension.App;
using AutoDimension.Core;
using Autodesk.Revit.UI;
using LicenseServerStandIn;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>The licence service against the refusing stand-in server, the gate's check, and My account.</summary>
public class LicenseTests
{
    internal static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private static T WithServer<T>(string url, Func<T> act)
    {
        // Restoring a null previous value removes the variable, so a run that had none ends with
        // none.
        var before = Environment.GetEnvironmentVariable(LicenseService.ServerSetting);
        Environment.SetEnvironmentVariable(LicenseService.ServerSetting, url);
        try { return act(); }
        finally { Environment.SetEnvironmentVariable(LicenseService.ServerSetting, before); }
    }

    [Fact]
    public void RefusedKeyIsInvalidWithServerMessageAndNothingIsStored()
    {
        using var server = new RefusingLicenseServer(FreePort());
        var result = WithServer(server.Url, () => LicenseService.CheckLicenseAsync("ABCD-1234").GetAwaiter().GetResult());

        Assert.Equal(LicenseStatus.InvalidKey, result.Status);
        Assert.Contains("servidor de teste", result.Message);
        // The key must reach the server in the request body even though the server refuses it.
        Assert.Contains("ABCD-1234", server.Requests.Single().body);
        Assert.Null(LicenseService.StoredKey);
        Assert.False(File.Exists(Path.Combine(TestSetup.AppDataDir, "license.cache")));
    }

    [Fact]
    public void NoServerAndNoCacheIsNetworkError()
    {
        var result = WithServer($"http://127.0.0.1:{FreePort()}", () => LicenseService.CheckLicenseAsync("ABCD-1234").GetAwaiter().GetResult());
        Assert.Equal(LicenseStatus.NetworkErrorNoCache, result.Status);
        Assert.False(result.IsGranted);
    }

    [Fact]
    public void GateCheckRefusesWithoutStoredKeyAndAsksNoServer()
    {
        using var server = new RefusingLicenseServer(FreePort());
        var result = WithServer(server.Url, LicenseGate.Verificar);
        Assert.False(result.IsGranted);
        Assert.Empty(server.Requests);
    }

    [Fact]
    public void AccountShowsNoKeyAndSwitchAsksServerToDisconnect()
    {
        using var server = new RefusingLicenseServer(FreePort());
        // CommandLink4 chooses the fourth link of the first dialog and Yes answers the next one.
        // The server then records exactly one request, the disconnect.
        var (result, dialogs) = WithServer(server.Url, () => Host.Run(new AccountCommand(), Host.Sample(), answers: new[]
        {
            TaskDialogResult.CommandLink4, TaskDialogResult.Yes,
        }));

        Assert.Equal(Result.Succeeded, result);
        Assert.Contains(Strings.Get("account.noKey"), dialogs[0]);
        Assert.Equal("/v1/device/disconnect", server.Requests.Single().path);
        Assert.Contains("nenhum computador é desconectado", dialogs.Last());
    }
}
