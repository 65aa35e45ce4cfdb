/*
 * Runs the upload in a fixed order. After parsing the options, it builds the shared context and
 * resolves the app alias. Then it derives the artifact path, platform, version name and changelog
 * before building one UploadRequest. The path comes first because the platform can be inferred
 * from it, and the platform comes before the version, because only a Windows artifact is read for
 * a version. The request goes to AppCenterClient.UploadAsync along with the API key and the verify
 * choice, and Report renders the UploadResult. Every CliException thrown in this file uses exit
 * code 2.
 */
using AppCenter.Cli.Api;
using AppCenter.Cli.Cli;
using AppCenter.Cli.Configuration;
using AppCenter.Cli.Metadata;
using AppCenter.Cli.Output;

namespace AppCenter.Cli.Commands;

/// <summary>
/// <c>appcenter upload</c> —— **主命令**。
///
/// 它把「建/更新草稿版本」和「传产物」收敛成一次调用。**不包含发布**：
/// 新建的版本仍是 Draft，必须到管理后台人工点「发布」。
/// </summary>
public sealed class UploadCommand
{
    /// <summary>
    /// changelog-from-git is a flag, so a following file positional is not swallowed; a git range
    /// must therefore be written as --changelog-from-git=range.
    /// </summary>
    private static readonly HashSet<string> Flags = new(StringComparer.OrdinalIgnoreCase)
    {
        "json", "verbose", "no-progress", "help", "dry-run", "no-verify", "changelog-from-git", "insecure",
    };

    public async Task<int> RunAsync(IReadOnlyList<string> args, CancellationToken cancellationToken)
    {
        var parsed = CommandArgs.Parse(args, Flags);
        if (parsed.Has("help"))
        {
            HelpText.PrintUpload();
            return 0;
        }

        var context = CommandContext.Create(parsed);
        var reporter = context.Reporter;

        var app = context.ResolveApp(parsed.Get("app"), out var appAlias);

        // ① 解析产物
        var filePath = ResolveArtifactPath(context, parsed, app);

        // ② 解析平台（命令行 > 配置 > 扩展名）
        var platform = PlatformResolver.Resolve(parsed.Get("platform"), app?.Platform, filePath);

        // ③ 解析版本名
        string? versionName = parsed.Get("version");
        // An explicit --version always wins. For platforms other than Windows, a missing version
        // stays null in the request.
        if (string.IsNullOrWhiteSpace(versionName) && platform == "Windows")
        {
            // 只有 Windows 支持从二进制读版本；Android 的版本名必须由调用方给。
            versionName = FileVersionReader.TryRead(filePath);
        }

        // ④ 解析更新说明
        var changelog = ResolveChangelog(context, parsed, app);

        // Optional fields prefer the command-line option and fall back to the app alias or the
        // config defaults; VersionCode is null when --code is absent.
        var request = new UploadRequest
        {
            ProjectSlug = context.Project,
            Platform = platform,
            Identifier = FirstNonEmpty(parsed.Get("identifier"), app?.Identifier),
            VersionName = versionName,
            VersionCode = parsed.GetInt("code"),
            ChannelName = FirstNonEmpty(parsed.Get("channel"), context.Config?.Defaults.Channel),
            MinOsVersion = FirstNonEmpty(parsed.Get("min-os"), context.Config?.Defaults.MinOs),
            Changelog = changelog,
            DryRun = parsed.Has("dry-run"),
            FilePath = filePath,
        };

        // The trace shows the endpoint, project, platform and file path; the API key is not
        // included.
        reporter.Trace($"POST {context.ApiUrl.TrimEnd('/')}/api/app/ci/upload-release");
        reporter.Trace($"project={request.ProjectSlug} platform={request.Platform} file={request.FilePath}");

        using var client = new AppCenterClient(context.ApiUrl, context.TimeoutSeconds, context.Insecure, reporter);
        // --no-verify turns off the post-upload hash comparison. A dry run is carried inside the
        // request, so the client is still called.
        var result = await client.UploadAsync(request, context.ApiKey, verifySha256: !parsed.Has("no-verify"), cancellationToken);

        Report(context, result, appAlias);
        return 0;
    }

    private static string ResolveArtifactPath(CommandContext context, CommandArgs parsed, AppConfig? app)
    {
        // Only the first positional is used, and any extra positionals are ignored.
        var positional = parsed.Positionals.FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(positional))
        {
            var path = Path.GetFullPath(positional);
            // A nonexistent path is accepted when it contains * or ?, and it is then returned as a
            // full path without any expansion here.
            if (!File.Exists(path) && !path.Contains('*') && !path.Contains('?'))
            {
                throw new CliException(2, $"找不到产物文件：{path}");
            }

            return path;
        }

        if (!string.IsNullOrWhiteSpace(app?.Artifact))
        {
            // Relative artifact patterns from the config resolve against the config file's
            // directory, or against the working directory when no config was loaded.
            var baseDir = context.Config?.Directory ?? Environment.CurrentDirectory;
            return ArtifactResolver.Resolve(app.Artifact!, baseDir);
        }

        throw new CliException(2, "请给出产物文件路径（位置参数），或在配置里写 apps.<别名>.artifact。");
    }

    private static string? ResolveChangelog(CommandContext context, CommandArgs parsed, AppConfig? app)
    {
        var inline = parsed.Get("changelog");
        var file = parsed.Get("changelog-file");
        var fromGit = parsed.Has("changelog-from-git");

        var sources = new List<string>();
        // A source counts when its value is non-null, so --changelog= counts and yields an empty
        // changelog, while a bare --changelog with no value is ignored.
        if (inline is not null) sources.Add("--changelog");
        if (file is not null) sources.Add("--changelog-file");
        if (fromGit) sources.Add("--changelog-from-git");

        // At most one explicit source is allowed. For example, --changelog x together with
        // --changelog-from-git fails, naming both, before any file or git access.
        if (sources.Count > 1)
        {
            throw new CliException(2, "更新说明只能选一种来源，当前同时给了：" + string.Join(" / ", sources));
        }

        if (inline is not null)
        {
            return inline;
        }

        if (file is not null)
        {
            return ReadTextFile(context, file);
        }

        if (fromGit)
        {
            // The text after '=' is passed as the range, or null for the bare switch.
            return GitChangelog.Build(parsed.Get("changelog-from-git"));
        }

        // The alias's ChangelogFile is used only when no command-line source was chosen.
        if (!string.IsNullOrWhiteSpace(app?.ChangelogFile))
        {
            return ReadTextFile(context, app!.ChangelogFile!);
        }

        return null;
    }

    private static string ReadTextFile(CommandContext context, string path)
    {
        // Relative paths resolve against the config directory when a config was loaded, otherwise
        // against the working directory; GetFullPath also normalizes segments such as "..".
        var full = Path.GetFullPath(Path.IsPathRooted(path)
            ? path
            : Path.Combine(context.Config?.Directory ?? Environment.CurrentDirectory, path));

        if (!File.Exists(full))
        {
            throw new CliException(2, $"找不到更新说明文件：{full}");
        }

        // Content is trimmed before the emptiness check, so a file holding only blank lines is
        // rejected with exit code 2.
        var content = File.ReadAllText(full).Trim();
        if (string.IsNullOrWhiteSpace(content))
        {
            throw new CliException(2, $"更新说明文件是空的：{full}");
        }

        return content;
    }

    private static void Report(CommandContext context, UploadResult result, string? appAlias)
    {
        var reporter = context.Reporter;

        // JSON mode emits one object and returns, so none of the human-readable lines below are
        // printed.
        if (reporter.Json)
        {
            reporter.WriteJson(new
            {
                success = true,
                command = "upload",
                releaseId = result.ReleaseId,
                appId = result.AppId,
                projectSlug = context.Project,
                app = appAlias,
                platform = result.Platform,
                identifier = result.Identifier,
                versionName = result.VersionName,
                versionCode = result.VersionCode,
                status = result.Status,
                newRelease = result.IsNewRelease,
                dryRun = result.DryRun,
                artifactId = result.ArtifactId,
                fileName = result.FileName,
                size = result.Size,
                sha256 = result.Sha256,
                replacedExistingArtifact = result.ReplacedExistingArtifact,
                apiKeyName = result.ApiKeyName,
                nextStep = result.NextStep,
            });
            return;
        }

        reporter.Success(result.DryRun
            ? $"预检通过：{result.FileName}"
            : $"已上传 {result.FileName}");

        reporter.Detail("项目", $"{context.Project} / {result.Identifier} ({result.Platform})");
        reporter.Detail("版本", result.VersionName + (result.VersionCode is { } code ? $"  (code {code})" : string.Empty));
        reporter.Detail("产物", Reporter.FormatSize(result.Size) + "   sha256 " + ShortHash(result.Sha256));

        if (result.ReplacedExistingArtifact)
        {
            reporter.Detail("提示", "已替换同名旧产物（重跑同一次构建的幂等行为）");
        }

        // The wording depends first on whether this was a dry run, then on whether the server
        // created a new draft or reused an existing one.
        reporter.Detail("状态", result.DryRun
            ? "预检模式，未写入任何数据"
            : (result.IsNewRelease ? "已新建草稿版本" : "已复用已有草稿版本") + "，尚未对外可见");

        // The next step and the releaseId are shown only for real uploads, not for dry runs.
        if (!result.DryRun)
        {
            reporter.Detail("下一步", "在管理后台「版本」页点「发布」");
            reporter.Detail("releaseId", result.ReleaseId.ToString());
        }

        if (!string.IsNullOrWhiteSpace(result.ApiKeyName))
        {
            reporter.Detail("凭证", result.ApiKeyName!);
        }
    }

    private static string ShortHash(string? hash)
    {
        if (string.IsNullOrWhiteSpace(hash))
        {
            return "—";
        }

        // A 64-character SHA-256 hex string prints as its first 16 characters plus "…"; hashes of
        // 16 characters or fewer print whole.
        return hash.Length > 16 ? hash[..16] + "…" : hash;
    }

    /// <summary>
    /// A whitespace-only preferred value falls through to the fallback, which is returned as it is,
    /// even when it is null or blank.
    /// </summary>
    private static string? FirstNonEmpty(string? preferred, string? fallback) =>
        !string.IsNullOrWhiteSpace(preferred) ? preferred : fallback;
}
