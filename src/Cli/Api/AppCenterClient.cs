using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using AppCenter.Cli.Cli;
using AppCenter.Cli.Output;

namespace AppCenter.Cli.Api;

/// <summary>
/// AppCenter CI 接口的客户端。把 HTTP 结果翻译成 CLI 的退出码：
/// 401/403 → 3，业务拒绝（其余 4xx）→ 4，网络、超时、5xx 与校验不符 → 5。
/// </summary>
public sealed class AppCenterClient : IDisposable
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http;
    private readonly Reporter _reporter;

    public AppCenterClient(string apiUrl, int timeoutSeconds, bool insecure, Reporter reporter)
    {
        if (!Uri.TryCreate(apiUrl, UriKind.Absolute, out var baseUri)
            || (baseUri.Scheme != Uri.UriSchemeHttps && baseUri.Scheme != Uri.UriSchemeHttp))
        {
            throw new CliException(2, $"API 地址无效：{apiUrl}");
        }

        if (baseUri.Scheme == Uri.UriSchemeHttp && !insecure)
        {
            throw new CliException(2, $"API 地址是 http：{apiUrl}。仅本地联调可加 --insecure。");
        }

        var handler = new HttpClientHandler();
        if (insecure)
        {
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
        }

        _http = new HttpClient(handler)
        {
            BaseAddress = new Uri(apiUrl.TrimEnd('/') + "/"),
            Timeout = TimeSpan.FromSeconds(timeoutSeconds),
        };
        _reporter = reporter;
    }

    public async Task<UploadResult> UploadAsync(UploadRequest request, string apiKey, bool verifySha256, CancellationToken cancellationToken)
    {
        using var form = new MultipartFormDataContent();
        AddField(form, "projectSlug", request.ProjectSlug);
        AddField(form, "platform", request.Platform);
        AddField(form, "identifier", request.Identifier);
        AddField(form, "versionName", request.VersionName);
        AddField(form, "versionCode", request.VersionCode?.ToString());
        AddField(form, "channelName", request.ChannelName);
        AddField(form, "minOsVersion", request.MinOsVersion);
        AddField(form, "changelog", request.Changelog);
        AddField(form, "dryRun", request.DryRun ? "true" : "false");

        await using var file = File.OpenRead(request.FilePath);
        var fileContent = new ProgressContent(file, _reporter);
        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        form.Add(fileContent, "file", Path.GetFileName(request.FilePath));

        var result = await SendAsync<UploadResult>(HttpMethod.Post, "api/app/ci/upload-release", apiKey, form, cancellationToken);

        if (verifySha256)
        {
            file.Position = 0;
            var local = Convert.ToHexString(await SHA256.HashDataAsync(file, cancellationToken));
            _reporter.Trace($"sha256 local={local} server={result.Sha256}");
            if (!string.Equals(local, result.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                throw new CliException(5, $"SHA256 校验不一致：本地 {local}，服务端 {result.Sha256}。请重新上传。");
            }
        }

        return result;
    }

    public Task<ReleaseListResult> GetReleasesAsync(
        string apiKey, string? projectSlug, string platform, string identifier,
        string? status, string? versionName, int skip, int take, CancellationToken cancellationToken)
    {
        var query = Query(("projectSlug", projectSlug), ("platform", platform), ("identifier", identifier),
            ("status", status), ("versionName", versionName), ("skip", skip.ToString()), ("take", take.ToString()));
        return SendAsync<ReleaseListResult>(HttpMethod.Get, "api/app/ci/releases" + query, apiKey, null, cancellationToken);
    }

    public Task<List<AppItem>> GetAppsAsync(string apiKey, string? projectSlug, CancellationToken cancellationToken) =>
        SendAsync<List<AppItem>>(HttpMethod.Get, "api/app/ci/apps" + Query(("projectSlug", projectSlug)), apiKey, null, cancellationToken);

    public void Dispose() => _http.Dispose();

    private async Task<T> SendAsync<T>(HttpMethod method, string path, string apiKey, HttpContent? content, CancellationToken cancellationToken)
    {
        using var message = new HttpRequestMessage(method, path) { Content = content };
        message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        _reporter.Trace($"{method} {new Uri(_http.BaseAddress!, path)}  Authorization: Bearer {apiKey}");

        HttpResponseMessage response;
        string body;
        try
        {
            response = await _http.SendAsync(message, cancellationToken);
            body = await response.Content.ReadAsStringAsync(cancellationToken);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            throw new CliException(5, $"请求超时（{_http.Timeout.TotalSeconds:0} 秒）。可用 --timeout 加长。");
        }
        catch (HttpRequestException ex)
        {
            throw new CliException(5, $"网络错误：{ex.Message}");
        }

        using (response)
        {
            _reporter.Trace($"← {(int)response.StatusCode} {body.Length} bytes");
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    return JsonSerializer.Deserialize<T>(body, Options)
                           ?? throw new CliException(5, "服务端返回了空结果。");
                }
                catch (JsonException)
                {
                    throw new CliException(5, $"服务端返回的不是预期的 JSON（HTTP {(int)response.StatusCode}）。");
                }
            }

            var serverMessage = ReadMessage(body) ?? response.ReasonPhrase ?? string.Empty;
            throw response.StatusCode switch
            {
                HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden =>
                    new CliException(3, $"鉴权失败（HTTP {(int)response.StatusCode}）：{serverMessage}"),
                >= HttpStatusCode.InternalServerError =>
                    new CliException(5, $"服务端错误（HTTP {(int)response.StatusCode}）：{serverMessage}"),
                _ => new CliException(4, $"服务端拒绝（HTTP {(int)response.StatusCode}）：{serverMessage}"),
            };
        }
    }

    private static string? ReadMessage(string body)
    {
        try
        {
            using var doc = JsonDocument.Parse(body);
            return doc.RootElement.ValueKind == JsonValueKind.Object
                   && doc.RootElement.TryGetProperty("message", out var message)
                ? message.GetString()
                : null;
        }
        catch (JsonException)
        {
            return string.IsNullOrWhiteSpace(body) ? null : body.Trim();
        }
    }

    private static void AddField(MultipartFormDataContent form, string name, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            form.Add(new StringContent(value), name);
        }
    }

    private static string Query(params (string Name, string? Value)[] pairs)
    {
        var parts = pairs.Where(p => !string.IsNullOrWhiteSpace(p.Value))
            .Select(p => $"{p.Name}={Uri.EscapeDataString(p.Value!)}");
        var query = string.Join('&', parts);
        return query.Length == 0 ? string.Empty : "?" + query;
    }

    /// <summary>边读边发并报告进度的文件内容。</summary>
    private sealed class ProgressContent(Stream source, Reporter reporter) : HttpContent
    {
        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context, CancellationToken cancellationToken)
        {
            var buffer = new byte[81920];
            long sent = 0;
            source.Position = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
            {
                await stream.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                sent += read;
                reporter.Progress(sent, source.Length);
            }
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context) =>
            SerializeToStreamAsync(stream, context, CancellationToken.None);

        protected override bool TryComputeLength(out long length)
        {
            length = source.Length;
            return true;
        }
    }
}
