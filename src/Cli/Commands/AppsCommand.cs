using AppCenter.Cli.Api;
using AppCenter.Cli.Cli;

namespace AppCenter.Cli.Commands;

/// <summary>
/// <c>appcenter apps</c> —— 列出凭证可见的应用，首次接入时用来抄标识。
/// </summary>
public sealed class AppsCommand
{
    private static readonly HashSet<string> Flags = new(StringComparer.OrdinalIgnoreCase)
    {
        "json", "verbose", "no-progress", "help", "insecure",
    };

    public async Task<int> RunAsync(IReadOnlyList<string> args, CancellationToken cancellationToken)
    {
        var parsed = CommandArgs.Parse(args, Flags);
        if (parsed.Has("help"))
        {
            HelpText.PrintApps();
            return 0;
        }

        // Without a project every project the key can see is listed.
        var context = CommandContext.Create(parsed, requireProject: false);

        using var client = new AppCenterClient(context.ApiUrl, context.TimeoutSeconds, context.Insecure, context.Reporter);
        var apps = await client.GetAppsAsync(context.ApiKey, context.Project, cancellationToken);

        if (context.Reporter.Json)
        {
            context.Reporter.WriteJson(new
            {
                success = true,
                command = "apps",
                project = context.Project,
                items = apps.Select(x => new
                {
                    appId = x.AppId,
                    project = x.ProjectSlug,
                    platform = x.Platform,
                    identifier = x.Identifier,
                    name = x.Name,
                }),
            });
            return 0;
        }

        if (apps.Count == 0)
        {
            context.Reporter.Warn("该凭证看不到任何应用。");
            return 0;
        }

        foreach (var app in apps)
        {
            context.Reporter.Info($"{app.ProjectSlug,-20} {app.Platform,-8} {app.Identifier,-32} {app.Name}");
        }

        return 0;
    }
}
