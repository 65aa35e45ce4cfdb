using AppCenter.Cli.Configuration;
using AppCenter.Cli.Output;

namespace AppCenter.Cli.Cli;

/// <summary>
/// 各命令共用的全局选项：API 地址、凭证、项目、超时与输出方式。优先级一律「命令行 &gt; 环境变量 &gt; 配置 &gt; 默认」。
/// </summary>
public sealed class CommandContext
{
    public const string DefaultApiUrl = "https://api.app.callaria.com";

    private CommandContext(string apiUrl, string apiKey, string? project, int timeoutSeconds, bool insecure,
        Reporter reporter, AppCenterConfig? config)
    {
        ApiUrl = apiUrl;
        ApiKey = apiKey;
        Project = project;
        TimeoutSeconds = timeoutSeconds;
        Insecure = insecure;
        Reporter = reporter;
        Config = config;
    }

    public string ApiUrl { get; }
    public string ApiKey { get; }
    public string? Project { get; }
    public int TimeoutSeconds { get; }
    public bool Insecure { get; }
    public Reporter Reporter { get; }
    public AppCenterConfig? Config { get; }

    /// <param name="requireProject">只有 <c>apps</c> 允许不给项目：那时列出凭证可见的全部项目。</param>
    public static CommandContext Create(CommandArgs args, bool requireProject = true)
    {
        var reporter = new Reporter(args.Has("json"), args.Has("verbose"), args.Has("no-progress"));
        var config = AppCenterConfig.Load(args.Has("config") ? args.RequireValue("config") : null);

        var apiUrl = FirstNonEmpty(args.Get("api"), Environment.GetEnvironmentVariable("APPCENTER_API_URL"), config?.ApiUrl)
                     ?? DefaultApiUrl;

        var project = FirstNonEmpty(args.Get("project"), config?.Project);
        if (requireProject && project is null)
        {
            throw new CliException(2, "缺少项目：请用 --project 指定，或写在 .appcenter.json 的 project 里。");
        }

        var timeout = args.GetInt("timeout") ?? 1800;
        if (timeout < 1)
        {
            throw new CliException(2, "--timeout 必须是正整数（秒）。");
        }

        var apiKey = ReadApiKey(args);
        reporter.SetSecret(apiKey);
        return new CommandContext(apiUrl.Trim(), apiKey, project?.Trim(), timeout, args.Has("insecure"), reporter, config);
    }

    /// <summary>
    /// 按别名取配置里的应用；未给别名返回 null，别名在配置里不存在是用法错误。
    /// </summary>
    public AppConfig? ResolveApp(string? alias, out string? resolvedAlias)
    {
        resolvedAlias = null;
        if (string.IsNullOrWhiteSpace(alias))
        {
            return null;
        }

        if (Config is null)
        {
            throw new CliException(2, $"给了 --app {alias}，但没有找到 .appcenter.json。");
        }

        if (!Config.Apps.TryGetValue(alias.Trim(), out var app))
        {
            var known = Config.Apps.Count == 0 ? "（无）" : string.Join(" / ", Config.Apps.Keys);
            throw new CliException(2, $"配置里没有应用别名「{alias}」，已有：{known}。");
        }

        resolvedAlias = alias.Trim();
        return app;
    }

    private static string ReadApiKey(CommandArgs args)
    {
        string? key;
        if (args.Has("key-file"))
        {
            var path = Path.GetFullPath(args.RequireValue("key-file"));
            if (!File.Exists(path))
            {
                throw new CliException(2, $"找不到凭证文件：{path}");
            }

            key = File.ReadAllText(path).Trim();
        }
        else
        {
            key = Environment.GetEnvironmentVariable("APPCENTER_API_KEY")?.Trim();
        }

        return string.IsNullOrEmpty(key)
            ? throw new CliException(2, "缺少发布凭证：请设置环境变量 APPCENTER_API_KEY，或用 --key-file 指定凭证文件。")
            : key;
    }

    private static string? FirstNonEmpty(params string?[] values) =>
        values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
}
