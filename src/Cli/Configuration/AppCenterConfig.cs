using System.Text.Json;
using System.Text.Json.Nodes;
using AppCenter.Cli.Cli;

namespace AppCenter.Cli.Configuration;

/// <summary>
/// <c>.appcenter.json</c>：会被提交进仓库，所以只放项目与应用的描述，**不放任何密钥**。
/// </summary>
public sealed class AppCenterConfig
{
    public const string FileName = ".appcenter.json";

    /// <summary>出现即报错的字段名（不区分大小写，任意层级）。</summary>
    private static readonly HashSet<string> ForbiddenFields = new(StringComparer.OrdinalIgnoreCase)
    {
        "apiKey", "key", "token",
    };

    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    public string? ApiUrl { get; set; }

    public string? Project { get; set; }

    public Dictionary<string, AppConfig> Apps { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public DefaultsConfig Defaults { get; set; } = new();

    /// <summary>配置文件所在目录，相对路径都以它为基准。</summary>
    public string Directory { get; private set; } = string.Empty;

    /// <summary>
    /// 读 <paramref name="explicitPath"/>；未给时从当前目录逐级向上找 <c>.appcenter.json</c>，找不到返回 null。
    /// </summary>
    public static AppCenterConfig? Load(string? explicitPath)
    {
        string? path;
        if (!string.IsNullOrWhiteSpace(explicitPath))
        {
            path = Path.GetFullPath(explicitPath);
            if (!File.Exists(path))
            {
                throw new CliException(2, $"找不到配置文件：{path}");
            }
        }
        else
        {
            path = Find(Environment.CurrentDirectory);
            if (path is null)
            {
                return null;
            }
        }

        JsonNode? root;
        try
        {
            root = JsonNode.Parse(File.ReadAllText(path), documentOptions: new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            });
        }
        catch (JsonException ex)
        {
            throw new CliException(2, $"配置文件不是合法的 JSON：{path}（{ex.Message}）");
        }

        if (root is not JsonObject)
        {
            throw new CliException(2, $"配置文件必须是一个 JSON 对象：{path}");
        }

        if (FindForbidden(root) is { } field)
        {
            throw new CliException(2, $"配置文件 {path} 含有禁止的字段「{field}」：凭证只能放在环境变量 APPCENTER_API_KEY 或 --key-file 指向的文件里。");
        }

        AppCenterConfig config;
        try
        {
            config = root.Deserialize<AppCenterConfig>(Options) ?? new AppCenterConfig();
        }
        catch (JsonException ex)
        {
            throw new CliException(2, $"配置文件格式不对：{path}（{ex.Message}）");
        }

        config.Apps = new Dictionary<string, AppConfig>(config.Apps ?? new(), StringComparer.OrdinalIgnoreCase);
        config.Defaults ??= new DefaultsConfig();
        config.Directory = Path.GetDirectoryName(path)!;
        return config;
    }

    private static string? Find(string directory)
    {
        for (var dir = new DirectoryInfo(directory); dir is not null; dir = dir.Parent)
        {
            var candidate = Path.Combine(dir.FullName, FileName);
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        return null;
    }

    private static string? FindForbidden(JsonNode? node)
    {
        switch (node)
        {
            case JsonObject obj:
                foreach (var (name, value) in obj)
                {
                    if (ForbiddenFields.Contains(name))
                    {
                        return name;
                    }

                    if (FindForbidden(value) is { } nested)
                    {
                        return nested;
                    }
                }

                return null;
            case JsonArray array:
                return array.Select(FindForbidden).FirstOrDefault(x => x is not null);
            default:
                return null;
        }
    }
}

public sealed class DefaultsConfig
{
    public string? Channel { get; set; }

    public string? MinOs { get; set; }
}
