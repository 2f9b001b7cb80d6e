using AutoDimension.Core;
using LicenseServerStandIn;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>The update notice's check against a feed on this machine.</summary>
public class UpdateCheckerTests
{
    private static UpdateInfo Check(string feedUrl, Version installed)
    {
        var before = Environment.GetEnvironmentVariable(UpdateChecker.FeedSetting);
        Environment.SetEnvironmentVariable(UpdateChecker.FeedSetting, feedUrl);
        // The previous value is restored even if the check throws, so later tests see the setting
        // unchanged.
        try { return UpdateChecker.CheckAsync(installed).GetAwaiter().GetResult(); }
        finally { Environment.SetEnvironmentVariable(UpdateChecker.FeedSetting, before); }
    }

    [Fact]
    public void NewerVersionOnTheFeedIsReportedAndTheSameVersionIsNot()
    {
        // The server answers with this JSON body, and the feed path is appended to its Url.
        using var server = new RefusingLicenseServer(LicenseTests.FreePort(), @"{ ""version"": ""1.4.2"", ""download"": ""http://127.0.0.1/x.zip"" }");
        var feed = server.Url + "/downloads/latest.json";

        var newer = Check(feed, new Version(1, 4, 1));
        Assert.Equal("1.4.2", newer.Version);
        Assert.Equal("http://127.0.0.1/x.zip", newer.Download);
        Assert.Null(Check(feed, new Version(1, 4, 2)));
    }

    [Fact]
    public void NoFeedGivesNothingAndLogsWhy()
    {
        // Nothing is started on this port, so the request fails; CheckAsync returns null and
        // writes the exception type to update-check.log.
        Assert.Null(Check($"http://127.0.0.1:{LicenseTests.FreePort()}/downloads/latest.json", new Version(1, 0)));
        Assert.Contains("HttpRequestException", File.ReadAllText(Path.Combine(TestSetup.AppDataDir, "update-check.log")));
    }
}
