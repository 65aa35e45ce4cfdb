namespace AppCenter.Cli.Output;

/// <summary>
/// 统一的终端输出。--json 时 stdout 只留 JSON：文字行一律不写，警告与跟踪走 stderr。
/// </summary>
public sealed class Reporter
{
    private readonly bool _verbose;
    private readonly bool _progress;
    private string? _secret;
    private int _lastPercent = -1;

    public Reporter(bool json, bool verbose, bool noProgress)
    {
        Json = json;
        _verbose = verbose;
        _progress = !json && !noProgress;
    }

    public bool Json { get; }

    /// <summary>登记密钥，之后 <see cref="Trace"/> 输出里出现的密钥都会被遮住。</summary>
    public void SetSecret(string secret) => _secret = secret;

    public void Info(string message)
    {
        if (!Json)
        {
            Console.Out.WriteLine(message);
        }
    }

    public void Warn(string message) => Console.Error.WriteLine("⚠ " + message);

    public void Success(string message) => Info("✔ " + message);

    public void Detail(string label, string value) => Info($"  {label,-8} {value}");

    public void WriteJson(object value) => Console.Out.WriteLine(JsonOutput.Serialize(value));

    /// <summary>只在 --verbose 时输出到 stderr，密钥只留首尾各 4 位。</summary>
    public void Trace(string message)
    {
        if (!_verbose)
        {
            return;
        }

        if (!string.IsNullOrEmpty(_secret))
        {
            message = message.Replace(_secret, Mask(_secret));
        }

        Console.Error.WriteLine("» " + message);
    }

    public void Progress(long sent, long total)
    {
        if (!_progress || total <= 0)
        {
            return;
        }

        var percent = (int)(sent * 100 / total);
        if (percent == _lastPercent)
        {
            return;
        }

        _lastPercent = percent;
        Console.Error.Write($"\r上传中 {percent,3}%  {FormatSize(sent)} / {FormatSize(total)}   ");
        if (sent >= total)
        {
            Console.Error.WriteLine();
        }
    }

    public static string Mask(string secret) =>
        secret.Length <= 8 ? new string('*', secret.Length) : secret[..4] + new string('*', secret.Length - 8) + secret[^4..];

    /// <summary>与桌面端列表相同的 1024 进制分档，保留一位小数。</summary>
    public static string FormatSize(long size) => size switch
    {
        < 1024 => $"{size}B",
        < 1024 * 1024 => $"{size / 1024.0:0.0}KB",
        < 1024 * 1024 * 1024 => $"{size / (1024.0 * 1024):0.0}MB",
        _ => $"{size / (1024.0 * 1024 * 1024):0.0}GB",
    };
}
