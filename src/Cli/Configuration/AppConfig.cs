namespace AppCenter.Cli.Configuration;

/// <summary>
/// <c>.appcenter.json</c> 里 <c>apps.&lt;别名&gt;</c> 的一项。
/// </summary>
public sealed class AppConfig
{
    public string? Platform { get; set; }

    public string? Identifier { get; set; }

    /// <summary>产物路径或 glob，相对路径以配置文件所在目录为基准。</summary>
    public string? Artifact { get; set; }

    public string? ChangelogFile { get; set; }
}
