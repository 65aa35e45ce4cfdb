using AppCenter.Cli.Cli;

namespace AppCenter.Cli.Metadata;

/// <summary>
/// 平台名的唯一出口：命令行 &gt; 配置 &gt; 扩展名，最终都规范成服务端的拼写。
/// </summary>
public static class PlatformResolver
{
    private static readonly string[] Platforms = ["Android", "Windows", "MacOS", "IOS", "Web"];

    public static string Resolve(string? commandLine, string? configured, string filePath)
    {
        if (!string.IsNullOrWhiteSpace(commandLine))
        {
            return Normalize(commandLine);
        }

        if (!string.IsNullOrWhiteSpace(configured))
        {
            return Normalize(configured);
        }

        return Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            ".apk" => "Android",
            ".exe" or ".msi" => "Windows",
            _ => throw new CliException(2, $"无法从扩展名推断平台：{Path.GetFileName(filePath)}，请用 --platform 指定。"),
        };
    }

    public static string Normalize(string value)
    {
        var match = Platforms.FirstOrDefault(p => string.Equals(p, value.Trim(), StringComparison.OrdinalIgnoreCase));
        return match ?? throw new CliException(2, $"未知平台「{value}」，可用值：{string.Join(" / ", Platforms)}。");
    }
}
