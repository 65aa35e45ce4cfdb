using AppCenter.Stubs.Api;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppCenter.Cli.Tests;

/// <summary>
/// Hosts the API stand-in on 127.0.0.1 inside the test process and runs the CLI through its own
/// Main, in a fresh working folder, capturing stdout and stderr.
/// </summary>
public sealed class CliHarness : IAsyncLifetime
{
    public const string Key = "ak_local_smart_travel_ci";

    /// <summary>The seeded Android app of smart-travel, named on the command line.</summary>
    public static readonly string[] Travel = ["--project", "smart-travel", "--platform", "android", "--identifier", "com.example.travel"];

    private WebApplication? _app;

    public string ApiUrl { get; private set; } = string.Empty;

    public string WorkDir { get; set; } = string.Empty;

    public string KeyFile => Path.Combine(Path.GetTempPath(), "appcenter-tests.key");

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("APPCENTER_API_KEY", null);
        Environment.SetEnvironmentVariable("APPCENTER_API_URL", null);
        File.WriteAllText(KeyFile, Key + "\n");
        _app = ApiStub.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        await _app.StartAsync();
        ApiUrl = _app.Urls.First();
    }

    public async Task DisposeAsync()
    {
        if (_app is not null)
        {
            await _app.DisposeAsync();
        }
    }

    /// <summary>A new empty working folder; the CLI runs there until the next call.</summary>
    public string NewWorkDir()
    {
        WorkDir = Path.Combine(Path.GetTempPath(), "appcenter-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(WorkDir);
        return WorkDir;
    }

    /// <summary>The options that reach the stand-in with the seeded key.</summary>
    public string[] Server(params string[] args) => [.. args, "--api", ApiUrl, "--insecure", "--key-file", KeyFile];

    public string Artifact(string name, int size = 4096)
    {
        var path = Path.Combine(WorkDir, name);
        var bytes = new byte[size];
        Random.Shared.NextBytes(bytes);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    public async Task<(int Code, string Out, string Err)> Run(params string[] args)
    {
        if (WorkDir.Length == 0)
        {
            NewWorkDir();
        }

        var (stdout, stderr) = (Console.Out, Console.Error);
        var (outWriter, errWriter) = (new StringWriter(), new StringWriter());
        var cwd = Environment.CurrentDirectory;
        Console.SetOut(outWriter);
        Console.SetError(errWriter);
        Environment.CurrentDirectory = WorkDir;
        try
        {
            var code = await Program.Main(args);
            return (code, outWriter.ToString(), errWriter.ToString());
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
            Environment.CurrentDirectory = cwd;
        }
    }
}

[CollectionDefinition("cli")]
public sealed class CliCollection : ICollectionFixture<CliHarness>;
