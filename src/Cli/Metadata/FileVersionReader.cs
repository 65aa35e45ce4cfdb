using System.Diagnostics;

namespace AppCenter.Cli.Metadata;

/// <summary>
/// 读 Windows 产物的文件版本资源；读不到返回 null，由调用方决定是否报错。
/// </summary>
public static class FileVersionReader
{
    public static string? TryRead(string filePath)
    {
        try
        {
            var info = FileVersionInfo.GetVersionInfo(filePath);
            var version = !string.IsNullOrWhiteSpace(info.ProductVersion) ? info.ProductVersion : info.FileVersion;
            return string.IsNullOrWhiteSpace(version) ? null : version.Trim();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return null;
        }
    }
}
