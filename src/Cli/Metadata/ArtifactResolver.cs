using AppCenter.Cli.Cli;
using Microsoft.Extensions.FileSystemGlobbing;

namespace AppCenter.Cli.Metadata;

/// <summary>
/// 把配置里的 <c>artifact</c>（路径或 glob）解析成唯一的一个文件。
/// </summary>
public static class ArtifactResolver
{
    public static string Resolve(string pattern, string baseDirectory)
    {
        var full = Path.GetFullPath(pattern, baseDirectory);
        if (!full.Contains('*') && !full.Contains('?'))
        {
            return File.Exists(full) ? full : throw new CliException(2, $"找不到产物文件：{full}");
        }

        // glob 以第一个含通配符的段之前的目录为根，这样 "../out/*.apk" 也能匹配。
        var segments = full.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var firstWild = Array.FindIndex(segments, s => s.Contains('*') || s.Contains('?'));
        var root = string.Join(Path.DirectorySeparatorChar, segments[..firstWild]);
        if (string.IsNullOrEmpty(root))
        {
            root = Path.GetPathRoot(full)!;
        }

        var matcher = new Matcher(StringComparison.OrdinalIgnoreCase);
        matcher.AddInclude(string.Join('/', segments[firstWild..]));
        var matches = Directory.Exists(root)
            ? matcher.GetResultsInFullPath(root).OrderBy(x => x, StringComparer.Ordinal).ToList()
            : [];

        return matches.Count switch
        {
            1 => matches[0],
            0 => throw new CliException(2, $"产物 glob 没有匹配到文件：{full}"),
            _ => throw new CliException(2, $"产物 glob 匹配到 {matches.Count} 个文件，只能有一个：{Environment.NewLine}  "
                                           + string.Join(Environment.NewLine + "  ", matches)),
        };
    }
}
