namespace AppCenter.Cli.Api;

/// <summary><c>POST /api/app/ci/upload-release</c> 的表单字段，外加本地产物路径。</summary>
public sealed class UploadRequest
{
    public string? ProjectSlug { get; init; }
    public string Platform { get; init; } = string.Empty;
    public string? Identifier { get; init; }
    public string? VersionName { get; init; }
    public int? VersionCode { get; init; }
    public string? ChannelName { get; init; }
    public string? MinOsVersion { get; init; }
    public string? Changelog { get; init; }
    public bool DryRun { get; init; }
    public string FilePath { get; init; } = string.Empty;
}

public sealed class UploadResult
{
    public Guid ReleaseId { get; set; }
    public Guid AppId { get; set; }
    public string? Platform { get; set; }
    public string? Identifier { get; set; }
    public string? VersionName { get; set; }
    public int? VersionCode { get; set; }
    public string? Status { get; set; }
    public bool IsNewRelease { get; set; }
    public bool DryRun { get; set; }
    public Guid? ArtifactId { get; set; }
    public string? FileName { get; set; }
    public long Size { get; set; }
    public string? Sha256 { get; set; }
    public bool ReplacedExistingArtifact { get; set; }
    public string? ApiKeyName { get; set; }
    public string? NextStep { get; set; }
}

public sealed class ReleaseListResult
{
    public Guid AppId { get; set; }
    public string? Platform { get; set; }
    public string? Identifier { get; set; }
    public int TotalCount { get; set; }
    public List<ReleaseItem> Items { get; set; } = new();
}

public sealed class ReleaseItem
{
    public Guid ReleaseId { get; set; }
    public string? VersionName { get; set; }
    public int? VersionCode { get; set; }
    public string? Status { get; set; }
    public bool IsLatest { get; set; }
    public DateTimeOffset? PublishedAt { get; set; }
    public int ArtifactCount { get; set; }
    public long DownloadCount { get; set; }
    public string? UploadedByApiKeyName { get; set; }
}

public sealed class AppItem
{
    public Guid AppId { get; set; }
    public string? ProjectSlug { get; set; }
    public string? Platform { get; set; }
    public string? Identifier { get; set; }
    public string? Name { get; set; }
}
