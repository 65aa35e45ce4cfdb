// Stand-in for the AppCenter API server, which cannot be had here. It serves only the three CI calls
// that the appcenter CLI makes (upload-release, releases, apps) and does their work for real on state
// kept in memory and seeded from seed.json beside it. It is not the product's server.
//
//   dotnet run --project stubs/AppCenterApi -- --urls http://127.0.0.1:5080

using System.Security.Cryptography;
using System.Text.Json;
using AppCenter.Stubs.Api;
using Microsoft.AspNetCore.Http.Features;

ApiStub.Build(args).Run();

namespace AppCenter.Stubs.Api
{
    public static class ApiStub
    {
        public static WebApplication Build(string[] args, string? seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
            builder.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = long.MaxValue);
            builder.Services.AddSingleton(Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));

            var app = builder.Build();
            app.MapPost("/api/app/ci/upload-release", (HttpRequest request, Store store) => store.UploadAsync(request));
            app.MapGet("/api/app/ci/releases", (HttpRequest request, Store store) => store.Releases(request));
            app.MapGet("/api/app/ci/apps", (HttpRequest request, Store store) => store.Apps(request));
            return app;
        }
    }

    public sealed class Store
    {
        private readonly Seed _data;
        private readonly Lock _lock = new();

        private Store(Seed data) => _data = data;

        public static Store Load(string path) =>
            new(JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), JsonSerializerOptions.Web)
                ?? throw new InvalidOperationException("seed.json is empty"));

        public async Task<IResult> UploadAsync(HttpRequest request)
        {
            if (!request.HasFormContentType)
            {
                return Error(400, "请求必须是 multipart/form-data。");
            }

            var form = await request.ReadFormAsync();
            var file = form.Files["file"];
            byte[] bytes;
            if (file is null)
            {
                return Error(400, "缺少产物文件（表单字段 file）。");
            }

            using (var buffer = new MemoryStream())
            {
                await file.CopyToAsync(buffer);
                bytes = buffer.ToArray();
            }

            var sha256 = Convert.ToHexString(SHA256.HashData(bytes));
            var dryRun = bool.TryParse(form["dryRun"], out var dry) && dry;
            int? versionCode = int.TryParse(form["versionCode"], out var code) ? code : null;
            var versionName = Field(form, "versionName");

            lock (_lock)
            {
                if (Locate(request, Field(form, "projectSlug"), Field(form, "platform"), Field(form, "identifier"), out var key, out var app) is { } refused)
                {
                    return refused;
                }

                if (versionName is null)
                {
                    return Error(422, "缺少版本名：Android 请用 --version 指定；Windows 产物里没有读到文件版本。");
                }

                var release = _data.Releases.FirstOrDefault(r => r.AppId == app!.Id && r.VersionName == versionName);
                if (release is { Status: "Published" or "Withdrawn" })
                {
                    return Error(409, $"版本 {versionName} 已是 {release.Status}，不能再上传产物，请换一个版本名。");
                }

                var isNew = release is null;
                var replaced = release?.Artifacts.Any(a => a.FileName == file.FileName) ?? false;
                Artifact? artifact = null;
                if (!dryRun)
                {
                    if (release is null)
                    {
                        release = new Release { AppId = app!.Id, VersionName = versionName, CreatedAt = DateTimeOffset.Now };
                        _data.Releases.Add(release);
                    }

                    release.VersionCode = versionCode ?? release.VersionCode;
                    release.ChannelName = Field(form, "channelName") ?? release.ChannelName;
                    release.MinOsVersion = Field(form, "minOsVersion") ?? release.MinOsVersion;
                    release.Changelog = Field(form, "changelog") ?? release.Changelog;
                    release.UploadedByApiKeyName = key!.Name;

                    // The same file name replaces the old artifact, so re-running one build is idempotent.
                    release.Artifacts.RemoveAll(a => a.FileName == file.FileName);
                    artifact = new Artifact
                    {
                        FileName = file.FileName,
                        Size = bytes.LongLength,
                        Sha256 = sha256,
                        Content = bytes,
                    };
                    release.Artifacts.Add(artifact);
                }

                return Results.Ok(new
                {
                    releaseId = release?.Id ?? Guid.Empty,
                    appId = app!.Id,
                    platform = app.Platform,
                    identifier = app.Identifier,
                    versionName,
                    versionCode = versionCode ?? release?.VersionCode,
                    status = "Draft",
                    isNewRelease = isNew,
                    dryRun,
                    artifactId = artifact?.Id,
                    fileName = file.FileName,
                    size = bytes.LongLength,
                    sha256,
                    replacedExistingArtifact = replaced,
                    apiKeyName = key!.Name,
                    nextStep = dryRun ? "去掉 --dry-run 正式上传" : "在管理后台「版本」页点「发布」",
                });
            }
        }

        public IResult Releases(HttpRequest request)
        {
            var query = request.Query;
            var skip = int.TryParse(query["skip"], out var s) ? s : 0;
            var take = int.TryParse(query["take"], out var t) ? t : 20;
            if (skip < 0 || take is < 1 or > 200)
            {
                return Error(400, "skip 不能为负，take 取值范围 1..200。");
            }

            lock (_lock)
            {
                if (Locate(request, query["projectSlug"], query["platform"], query["identifier"], out _, out var app) is { } refused)
                {
                    return refused;
                }

                var all = _data.Releases.Where(r => r.AppId == app!.Id).ToList();
                var latest = all.Where(r => r.Status == "Published").MaxBy(r => r.PublishedAt);
                var matched = all
                    .Where(r => string.IsNullOrEmpty(query["status"]) || string.Equals(r.Status, query["status"], StringComparison.OrdinalIgnoreCase))
                    .Where(r => string.IsNullOrEmpty(query["versionName"]) || r.VersionName == query["versionName"])
                    .OrderByDescending(r => r.CreatedAt)
                    .ToList();

                return Results.Ok(new
                {
                    appId = app!.Id,
                    platform = app.Platform,
                    identifier = app.Identifier,
                    totalCount = matched.Count,
                    items = matched.Skip(skip).Take(take).Select(r => new
                    {
                        releaseId = r.Id,
                        versionName = r.VersionName,
                        versionCode = r.VersionCode,
                        status = r.Status,
                        isLatest = r == latest,
                        publishedAt = r.PublishedAt,
                        artifactCount = r.Artifacts.Count,
                        downloadCount = r.DownloadCount,
                        uploadedByApiKeyName = r.UploadedByApiKeyName,
                    }),
                });
            }
        }

        public IResult Apps(HttpRequest request)
        {
            var project = request.Query["projectSlug"].ToString();
            if (Authenticate(request) is not { } key)
            {
                return Error(401, "凭证无效或缺失。");
            }

            if (project.Length > 0 && !key.Projects.Contains(project))
            {
                return Error(403, $"凭证「{key.Name}」无权访问项目 {project}。");
            }

            return Results.Ok(_data.Apps
                .Where(a => key.Projects.Contains(a.ProjectSlug) && (project.Length == 0 || a.ProjectSlug == project))
                .Select(a => new { appId = a.Id, projectSlug = a.ProjectSlug, platform = a.Platform, identifier = a.Identifier, name = a.Name }));
        }

        /// <summary>Checks the key and its project, then finds the app by project, platform and identifier.</summary>
        private IResult? Locate(HttpRequest request, string? project, string? platform, string? identifier, out ApiKey? key, out App? app)
        {
            app = null;
            key = Authenticate(request);
            if (key is null)
            {
                return Error(401, "凭证无效或缺失。");
            }

            if (string.IsNullOrWhiteSpace(project))
            {
                return Error(400, "缺少项目 projectSlug。");
            }

            if (!key.Projects.Contains(project))
            {
                return Error(403, $"凭证「{key.Name}」无权访问项目 {project}。");
            }

            app = _data.Apps.FirstOrDefault(a => a.ProjectSlug == project
                                                 && string.Equals(a.Platform, platform, StringComparison.OrdinalIgnoreCase)
                                                 && a.Identifier == identifier);
            return app is null ? Error(404, $"项目 {project} 下没有 {platform} 应用 {identifier}，请先在管理后台创建。") : null;
        }

        private ApiKey? Authenticate(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            const string Bearer = "Bearer ";
            return header.StartsWith(Bearer, StringComparison.OrdinalIgnoreCase)
                ? _data.ApiKeys.FirstOrDefault(k => k.Key == header[Bearer.Length..].Trim())
                : null;
        }

        private static string? Field(IFormCollection form, string name) =>
            string.IsNullOrWhiteSpace(form[name]) ? null : form[name].ToString().Trim();

        private static IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);
    }

    public sealed class Seed
    {
        public List<Project> Projects { get; set; } = new();
        public List<ApiKey> ApiKeys { get; set; } = new();
        public List<App> Apps { get; set; } = new();
        public List<Release> Releases { get; set; } = new();
    }

    public sealed record Project(string Slug, string Name);

    public sealed record ApiKey(string Key, string Name, List<string> Projects);

    public sealed record App(Guid Id, string ProjectSlug, string Platform, string Identifier, string Name);

    public sealed class Release
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid AppId { get; set; }
        public string VersionName { get; set; } = string.Empty;
        public int? VersionCode { get; set; }
        public string Status { get; set; } = "Draft";
        public string? ChannelName { get; set; }
        public string? MinOsVersion { get; set; }
        public string? Changelog { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset? PublishedAt { get; set; }
        public long DownloadCount { get; set; }
        public string? UploadedByApiKeyName { get; set; }
        public List<Artifact> Artifacts { get; set; } = new();
    }

    public sealed class Artifact
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string FileName { get; set; } = string.Empty;
        public long Size { get; set; }
        public string Sha256 { get; set; } = string.Empty;
        public byte[]? Content { get; set; }
    }
}
