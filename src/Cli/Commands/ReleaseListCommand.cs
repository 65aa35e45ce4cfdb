/*
 * Lists an app's releases. It parses the options, builds the shared command context, and takes the
 * platform and identifier from explicit options or the configured app alias. It then validates the
 * status filter and page size and fetches the releases through AppCenterClient. The result is
 * written either as one JSON object in JSON mode, or as a header followed by one aligned line per
 * release.
 */
using AppCenter.Cli.Api;
using AppCenter.Cli.Cli;
using AppCenter.Cli.Metadata;
using AppCenter.Cli.Output;

namespace AppCenter.Cli.Commands;

/// <summary>
/// <c>appcenter release list</c> —— 用发布凭证查看一个应用的版本状态。
/// </summary>
public sealed class ReleaseListCommand
{
    private static readonly HashSet<string> Flags = new(StringComparer.OrdinalIgnoreCase)
    {
        "json", "verbose", "no-progress", "help", "insecure",
    };

    /// <summary>
    /// Keys are lowercase, but the comparer ignores case, so DRAFT and Draft match too; the values
    /// are the canonical names passed to the client.
    /// </summary>
    private static readonly Dictionary<string, string> Statuses = new(StringComparer.OrdinalIgnoreCase)
    {
        ["draft"] = "Draft",
        ["published"] = "Published",
        ["withdrawn"] = "Withdrawn",
    };

    public async Task<int> RunAsync(IReadOnlyList<string> args, CancellationToken cancellationToken)
    {
        var parsed = CommandArgs.Parse(args, Flags);
        if (parsed.Has("help"))
        {
            HelpText.PrintReleaseList();
            return 0;
        }

        var context = CommandContext.Create(parsed);
        var app = context.ResolveApp(parsed.Get("app"), out var appAlias);

        // An explicit --platform wins over the alias's configured platform; with neither present,
        // platform stays null and the check below stops the command.
        var platform = parsed.Get("platform") is { } raw
            ? PlatformResolver.Normalize(raw)
            : app?.Platform is { } configured ? PlatformResolver.Normalize(configured) : null;
        // The identifier follows the same order, but ?? skips only null, so a blank --identifier=
        // is kept here and then rejected below.
        var identifier = parsed.Get("identifier") ?? app?.Identifier;

        if (platform is null || string.IsNullOrWhiteSpace(identifier))
        {
            throw new CliException(2, "版本按应用归属：请用 --app 指定别名，或同时给 --platform 与 --identifier。");
        }

        var status = NormalizeStatus(parsed.Get("status"));
        // A missing or blank --take falls back to 20; non-integer values have already failed
        // inside GetInt with exit code 2.
        var take = parsed.GetInt("take") ?? 20;
        // Values such as 0 or 201 stop the command with exit code 2 before any client is created.
        if (take is < 1 or > 200)
        {
            throw new CliException(2, "--take 取值范围 1..200。");
        }

        using var client = new AppCenterClient(context.ApiUrl, context.TimeoutSeconds, context.Insecure, context.Reporter);
        // Status arrives either in canonical casing or as null, and null means no status filter;
        // --version is passed through as given.
        var result = await client.GetReleasesAsync(
            context.ApiKey, context.Project, platform, identifier,
            status, parsed.Get("version"), 0, take, cancellationToken);

        // JSON mode returns here, so stdout carries only the serialized object and none of the
        // text lines below.
        if (context.Reporter.Json)
        {
            context.Reporter.WriteJson(new
            {
                success = true,
                command = "release list",
                project = context.Project,
                app = appAlias,
                appId = result.AppId,
                platform = result.Platform,
                identifier = result.Identifier,
                total = result.TotalCount,
                items = result.Items.Select(x => new
                {
                    releaseId = x.ReleaseId,
                    versionName = x.VersionName,
                    versionCode = x.VersionCode,
                    status = x.Status,
                    isLatest = x.IsLatest,
                    publishedAt = x.PublishedAt,
                    artifactCount = x.ArtifactCount,
                    downloadCount = x.DownloadCount,
                    uploadedByApiKeyName = x.UploadedByApiKeyName,
                }),
            });
            return 0;
        }

        context.Reporter.Info($"{context.Project} / {result.Identifier} ({result.Platform})  共 {result.TotalCount} 个版本");
        // An empty result is not an error: a warning is shown and the exit code stays 0.
        if (result.Items.Count == 0)
        {
            context.Reporter.Warn("没有匹配的版本。");
            return 0;
        }

        foreach (var item in result.Items)
        {
            var latest = item.IsLatest ? " ★最新" : string.Empty;
            // Releases without PublishedAt show an em dash; the timestamp is formatted as stored,
            // with no time-zone conversion in this code.
            var published = item.PublishedAt is { } at ? at.ToString("yyyy-MM-dd HH:mm") : "—";
            var artifacts = item.ArtifactCount > 0 ? $"产物 {item.ArtifactCount}" : "未上传产物";
            var via = string.IsNullOrWhiteSpace(item.UploadedByApiKeyName) ? string.Empty : $"  经 {item.UploadedByApiKeyName}";
            // Alignment pads the version name to 14 characters and the status to 10, left-aligned.
            // Longer values are not truncated, so the columns shift.
            context.Reporter.Info($"  {item.VersionName,-14} {item.Status,-10} {published}  {artifacts}{latest}{via}");
        }

        return 0;
    }

    /// <summary>
    /// Trimmed, case-insensitive input such as " published " becomes Published. Blank input means
    /// no filter, and any other value raises exit code 2.
    /// </summary>
    private static string? NormalizeStatus(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        if (Statuses.TryGetValue(value.Trim(), out var normalized))
        {
            return normalized;
        }

        throw new CliException(2, $"未知状态「{value}」，可用值：Draft / Published / Withdrawn。");
    }
}
