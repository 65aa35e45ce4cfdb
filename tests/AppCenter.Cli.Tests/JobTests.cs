using System.Text.Json;
using Xunit;

namespace AppCenter.Cli.Tests;

/// <summary>One test a job, run as a user runs the CLI.</summary>
[Collection("cli")]
public sealed class JobTests(CliHarness cli)
{
    [Fact]
    public async Task Upload_creates_a_draft_then_reuses_it_and_replaces_the_artifact()
    {
        cli.NewWorkDir();
        var apk = cli.Artifact("app-release.apk");

        var first = await cli.Run(cli.Server(["upload", apk, .. CliHarness.Travel, "--version", "2.0.0", "--changelog", "首发", "--json"]));
        var second = await cli.Run(cli.Server(["upload", apk, .. CliHarness.Travel, "--version", "2.0.0", "--json"]));

        Assert.Equal(0, first.Code);
        using var one = JsonDocument.Parse(first.Out);
        using var two = JsonDocument.Parse(second.Out);
        Assert.True(one.RootElement.GetProperty("newRelease").GetBoolean());
        Assert.False(one.RootElement.GetProperty("replacedExistingArtifact").GetBoolean());
        Assert.Equal("Draft", one.RootElement.GetProperty("status").GetString());
        Assert.Equal("CI 构建机", one.RootElement.GetProperty("apiKeyName").GetString());
        Assert.False(two.RootElement.GetProperty("newRelease").GetBoolean());
        Assert.True(two.RootElement.GetProperty("replacedExistingArtifact").GetBoolean());
        Assert.Equal(one.RootElement.GetProperty("releaseId").GetString(), two.RootElement.GetProperty("releaseId").GetString());

        var list = await cli.Run(cli.Server(["release", "list", .. CliHarness.Travel, "--version", "2.0.0"]));
        // One artifact, not two, because the second upload replaced the first under the same file
        // name.
        Assert.Contains("产物 1", list.Out);
    }

    /// <summary>
    /// The key's project list limits the result; the test expects an app of another project,
    /// com.example.shop, to be left out.
    /// </summary>
    [Fact]
    public async Task Apps_lists_only_the_apps_the_key_can_see()
    {
        cli.NewWorkDir();
        var (code, stdout, _) = await cli.Run(cli.Server("apps"));

        Assert.Equal(0, code);
        Assert.Contains("com.example.travel", stdout);
        Assert.Contains("SmartTravel", stdout);
        Assert.DoesNotContain("com.example.shop", stdout);
    }

    /// <summary>
    /// Reads only seeded releases and creates no folder. It expects 1.1.0 to be the Published
    /// release marked latest, the one with the greatest PublishedAt, and 1.1.1 to be the only
    /// Withdrawn one.
    /// </summary>
    [Fact]
    public async Task Release_list_marks_the_newest_published_release_and_filters_by_status()
    {
        var all = await cli.Run(cli.Server(["release", "list", .. CliHarness.Travel]));
        var withdrawn = await cli.Run(cli.Server(["release", "list", .. CliHarness.Travel, "--status", "WITHDRAWN", "--json"]));

        Assert.Equal(0, all.Code);
        Assert.Matches(@"1\.1\.0\s+Published.*★最新", all.Out);
        Assert.DoesNotMatch(@"1\.0\.0.*★最新", all.Out);
        using var doc = JsonDocument.Parse(withdrawn.Out);
        Assert.Equal(1, doc.RootElement.GetProperty("total").GetInt32());
        Assert.Equal("1.1.1", doc.RootElement.GetProperty("items")[0].GetProperty("versionName").GetString());
    }

    /// <summary>
    /// config init writes .appcenter.json in the working folder. A second run without --force is
    /// expected to fail with exit 2 and name --force. A forced run succeeds, and an apps call run
    /// in that folder still exits 0.
    /// </summary>
    [Fact]
    public async Task Config_init_writes_a_template_that_loads_and_refuses_to_overwrite()
    {
        var dir = cli.NewWorkDir();

        var init = await cli.Run("config", "init");
        var again = await cli.Run("config", "init");
        var forced = await cli.Run("config", "init", "--force", "--json");
        var loaded = await cli.Run(cli.Server("apps", "--project", "smart-travel"));

        Assert.Equal(0, init.Code);
        Assert.True(File.Exists(Path.Combine(dir, ".appcenter.json")));
        Assert.Equal(2, again.Code);
        Assert.Contains("--force", again.Err);
        Assert.Equal(0, forced.Code);
        Assert.Equal(0, loaded.Code);
    }

    /// <summary>
    /// Needs no server. No arguments or an unknown command exits 2, and the unknown one is expected
    /// to print the command list, including release list, on stdout.
    /// </summary>
    [Fact]
    public async Task Help_and_version()
    {
        var root = await cli.Run("--help");
        var upload = await cli.Run("help", "upload");
        var perCommand = await cli.Run("release", "list", "-h");
        var version = await cli.Run("--version");
        var none = await cli.Run();
        var unknown = await cli.Run("publish");

        Assert.Equal(0, root.Code);
        Assert.Contains("退出码", root.Out);
        Assert.Contains("--dry-run", upload.Out);
        Assert.Contains("--take", perCommand.Out);
        Assert.Equal("1.0.0", version.Out.Trim());
        Assert.Equal(2, none.Code);
        Assert.Equal(2, unknown.Code);
        Assert.Contains("release list", unknown.Out);
    }
}
