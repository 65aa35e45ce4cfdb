using System.Diagnostics;
using System.Text.Json;
using AppCenter.Cli.Cli;
using AppCenter.Cli.Metadata;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace AppCenter.Cli.Tests;

/// <summary>The rules the jobs rest on.</summary>
[Collection("cli")]
public sealed class RuleTests(CliHarness cli)
{
    /// <summary>
    /// The flags set names the options that take no value, so --json does not swallow a.apk. -h
    /// counts as help, a value after = is split off, and everything after -- is positional, even an
    /// item that starts with dashes.
    /// </summary>
    [Fact]
    public void Command_args_keep_switches_apart_from_values()
    {
        var flags = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "json", "changelog-from-git" };

        var parsed = CommandArgs.Parse(
            ["--json", "a.apk", "--version", "1.0", "--changelog-from-git=v1..HEAD", "-h", "--", "--odd.apk"], flags);

        Assert.True(parsed.IsSwitch("json"));
        Assert.Equal(["a.apk", "--odd.apk"], parsed.Positionals);
        Assert.Equal("1.0", parsed.Get("version"));
        Assert.Equal("v1..HEAD", parsed.Get("changelog-from-git"));
        Assert.True(parsed.Has("help"));
        // A non-numeric --take is expected to raise CliException with exit code 2 once it is
        // parsed and read as a number.
        Assert.Equal(2, Assert.Throws<CliException>(() => CommandArgs.Parse(["--take", "x"], flags).GetInt("take")).ExitCode);
    }

    /// <summary>
    /// The config sits in the root while the CLI runs in root/sub, so it has to be found by
    /// searching upward. Its alias travel supplies the project, platform, identifier and an
    /// artifact glob. The expected app-9.apk shows that the glob resolves against the config's
    /// folder.
    /// </summary>
    [Fact]
    public async Task Command_line_wins_over_the_config_found_above_the_working_folder()
    {
        var root = cli.NewWorkDir();
        Directory.CreateDirectory(Path.Combine(root, "out"));
        cli.Artifact(Path.Combine("out", "app-9.apk"));
        File.WriteAllText(Path.Combine(root, ".appcenter.json"), $$"""
            { "apiUrl": "{{cli.ApiUrl}}", "project": "smart-travel",
              "apps": { "travel": { "platform": "ANDROID", "identifier": "com.example.travel", "artifact": "out/*.apk" } } }
            """);
        // Setting WorkDir directly makes the next Run use the sub folder without creating a new
        // one.
        cli.WorkDir = Directory.CreateDirectory(Path.Combine(root, "sub")).FullName;
        string[] args = ["upload", "--app", "travel", "--insecure", "--key-file", cli.KeyFile, "--version", "9.0.0", "--dry-run", "--json"];

        var fromConfig = await cli.Run(args);
        var overridden = await cli.Run([.. args, "--identifier", "com.example.missing"]);

        Assert.Equal(0, fromConfig.Code);
        using var doc = JsonDocument.Parse(fromConfig.Out);
        Assert.Equal("com.example.travel", doc.RootElement.GetProperty("identifier").GetString());
        Assert.Equal("app-9.apk", doc.RootElement.GetProperty("fileName").GetString());
        Assert.Equal("travel", doc.RootElement.GetProperty("app").GetString());
        Assert.Equal(4, overridden.Code);
    }

    [Fact]
    public async Task Exit_codes_follow_the_root_help()
    {
        cli.NewWorkDir();
        var apk = cli.Artifact("a.apk");
        // The test expects this key to be refused with exit 3.
        File.WriteAllText(Path.Combine(cli.WorkDir, "bad.key"), "ak_wrong");

        var noKey = await cli.Run("apps", "--api", cli.ApiUrl, "--insecure");
        var plainHttp = await cli.Run("apps", "--api", cli.ApiUrl, "--key-file", cli.KeyFile);
        var badKey = await cli.Run("apps", "--api", cli.ApiUrl, "--insecure", "--key-file", "bad.key");
        var otherProject = await cli.Run(cli.Server("apps", "--project", "demo-shop"));
        var published = await cli.Run(cli.Server(["upload", apk, .. CliHarness.Travel, "--version", "1.1.0"]));
        var noVersion = await cli.Run(cli.Server(["upload", apk, .. CliHarness.Travel]));
        // The test expects no listener on port 9 of loopback, so the connection fails.
        var unreachable = await cli.Run("apps", "--api", "http://127.0.0.1:9", "--insecure", "--key-file", cli.KeyFile);
        var noPlatform = await cli.Run(cli.Server(["upload", cli.Artifact("a.zip"), "--project", "smart-travel"]));

        Assert.Equal(2, noKey.Code);
        Assert.Equal(2, plainHttp.Code);
        Assert.Equal(3, badKey.Code);
        Assert.Equal(3, otherProject.Code);
        Assert.Equal(4, published.Code);
        Assert.Contains("Published", published.Err);
        Assert.Equal(4, noVersion.Code);
        Assert.Equal(5, unreachable.Code);
        Assert.Equal(2, noPlatform.Code);
    }

    /// <summary>
    /// A throwaway server answers the upload with sha256 "00", which cannot equal a real 64-digit
    /// hash. The CLI must then exit 5 and mention SHA256, while --no-verify skips the comparison
    /// and exits 0.
    /// </summary>
    [Fact]
    public async Task A_server_sha256_that_differs_from_the_file_is_exit_5_unless_no_verify()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var server = builder.Build();
        // Only the upload route exists; it echoes the file name and length, so the hash is the
        // only part of the reply that differs.
        server.MapPost("/api/app/ci/upload-release", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            return Results.Ok(new { fileName = form.Files[0].FileName, size = form.Files[0].Length, sha256 = "00", status = "Draft" });
        });
        await server.StartAsync();
        cli.NewWorkDir();
        string[] args = ["upload", cli.Artifact("v.apk"), .. CliHarness.Travel, "--version", "5", "--api", server.Urls.First(), "--insecure", "--key-file", cli.KeyFile];

        var verified = await cli.Run(args);
        var unverified = await cli.Run([.. args, "--no-verify"]);

        Assert.Equal(5, verified.Code);
        Assert.Contains("SHA256", verified.Err);
        Assert.Equal(0, unverified.Code);
    }

    [Fact]
    public async Task Dry_run_checks_without_storing()
    {
        cli.NewWorkDir();
        var apk = cli.Artifact("dry.apk");

        var dry = await cli.Run(cli.Server(["upload", apk, .. CliHarness.Travel, "--version", "3.0.0", "--dry-run"]));
        var list = await cli.Run(cli.Server(["release", "list", .. CliHarness.Travel, "--version", "3.0.0", "--json"]));

        Assert.Equal(0, dry.Code);
        Assert.Contains("预检通过", dry.Out);
        using var doc = JsonDocument.Parse(list.Out);
        Assert.Equal(0, doc.RootElement.GetProperty("total").GetInt32());
    }

    /// <summary>
    /// Each bad input must end with exit 2: two changelog sources, --take outside 1..200, an
    /// unknown status or platform, an alias that no config defines, and a config whose app entry
    /// holds a Token field, which stderr must name.
    /// </summary>
    [Fact]
    public async Task Usage_errors_are_refused_before_any_request()
    {
        cli.NewWorkDir();
        var apk = cli.Artifact("c.apk");
        var twoSources = await cli.Run(cli.Server(["upload", apk, .. CliHarness.Travel, "--version", "4", "--changelog", "x", "--changelog-from-git"]));
        var takeLow = await cli.Run(cli.Server(["release", "list", .. CliHarness.Travel, "--take", "0"]));
        var takeHigh = await cli.Run(cli.Server(["release", "list", .. CliHarness.Travel, "--take", "201"]));
        var badStatus = await cli.Run(cli.Server(["release", "list", .. CliHarness.Travel, "--status", "live"]));
        var badPlatform = await cli.Run(cli.Server(["release", "list", "--project", "smart-travel", "--platform", "linux", "--identifier", "x"]));
        var unknownAlias = await cli.Run(cli.Server(["upload", apk, .. CliHarness.Travel, "--app", "ios"]));
        File.WriteAllText(Path.Combine(cli.WorkDir, ".appcenter.json"), """{ "project": "smart-travel", "apps": { "a": { "Token": "x" } } }""");
        var forbidden = await cli.Run(cli.Server("apps"));

        Assert.Equal(2, twoSources.Code);
        Assert.Equal(2, takeLow.Code);
        Assert.Equal(2, takeHigh.Code);
        Assert.Equal(2, badStatus.Code);
        Assert.Equal(2, badPlatform.Code);
        Assert.Equal(2, unknownAlias.Code);
        Assert.Equal(2, forbidden.Code);
        Assert.Contains("Token", forbidden.Err);
    }

    /// <summary>
    /// Builds a throwaway git repo in the work folder: one commit tagged v1, then two more. The
    /// changelog is expected to hold the subjects after the latest tag, newest first, each on a "-
    /// " line. A range that cannot be resolved must throw with exit 2.
    /// </summary>
    [Fact]
    public void Changelog_from_git_takes_the_subjects_since_the_latest_tag()
    {
        var repo = cli.NewWorkDir();
        // Identity is passed with -c on each call so commits work without a global git config;
        // output is redirected, and neither the exit code nor the output is checked.
        void Git(params string[] args)
        {
            var start = new ProcessStartInfo("git") { WorkingDirectory = repo, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in (string[])["-c", "user.name=t", "-c", "user.email=t@t", .. args])
            {
                start.ArgumentList.Add(arg);
            }

            using var process = Process.Start(start)!;
            process.WaitForExit();
        }

        Git("init", "-q");
        Git("commit", "-q", "--allow-empty", "-m", "old");
        Git("tag", "v1");
        Git("commit", "-q", "--allow-empty", "-m", "新功能");
        Git("commit", "-q", "--allow-empty", "-m", "修复崩溃");
        // GitChangelog.Build takes no folder, so the repo is made the current directory and the
        // old one is restored in finally for the tests that follow.
        var cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = repo;
        try
        {
            Assert.Equal("- 修复崩溃" + Environment.NewLine + "- 新功能", GitChangelog.Build(null));
            Assert.Equal(2, Assert.Throws<CliException>(() => GitChangelog.Build("nope..HEAD")).ExitCode);
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
    }
}
