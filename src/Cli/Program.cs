using System.Reflection;
using AppCenter.Cli.Cli;
using AppCenter.Cli.Commands;

namespace AppCenter.Cli;

/// <summary>
/// 入口：按第一个参数分派子命令。<see cref="CliException"/> 带出退出码，其余异常一律 1。
/// </summary>
public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        using var cts = new CancellationTokenSource();
        ConsoleCancelEventHandler onCancel = (_, e) =>
        {
            // Ctrl+C 只取消当前请求，让命令自己收尾退出。
            e.Cancel = true;
            cts.Cancel();
        };
        Console.CancelKeyPress += onCancel;

        try
        {
            return await RunAsync(args, cts.Token);
        }
        catch (CliException ex)
        {
            Console.Error.WriteLine(ex.Message);
            return ex.ExitCode;
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            Console.Error.WriteLine("已取消。");
            return 1;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("未预期的错误：" + ex);
            return 1;
        }
        finally
        {
            Console.CancelKeyPress -= onCancel;
        }
    }

    private static Task<int> RunAsync(string[] args, CancellationToken cancellationToken)
    {
        var command = args.Length > 0 ? args[0] : null;
        var rest = args.Skip(1).ToArray();

        switch (command)
        {
            case "upload":
                return new UploadCommand().RunAsync(rest, cancellationToken);
            case "apps":
                return new AppsCommand().RunAsync(rest, cancellationToken);
            case "release" when rest.Length > 0 && rest[0] == "list":
                return new ReleaseListCommand().RunAsync(rest[1..], cancellationToken);
            case "release":
                HelpText.PrintReleaseList();
                return Task.FromResult(2);
            case "config":
                return new ConfigCommand().RunAsync(rest, cancellationToken);
            case "help" or "--help" or "-h" or "-?":
                return Task.FromResult(PrintHelp(rest.FirstOrDefault()));
            case "--version":
                Console.Out.WriteLine(typeof(Program).Assembly
                    .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]);
                return Task.FromResult(0);
            case null:
                HelpText.PrintRoot();
                return Task.FromResult(2);
            default:
                Console.Error.WriteLine($"未知命令「{command}」。");
                HelpText.PrintRoot();
                return Task.FromResult(2);
        }
    }

    private static int PrintHelp(string? command)
    {
        switch (command)
        {
            case null:
                HelpText.PrintRoot();
                return 0;
            case "upload":
                HelpText.PrintUpload();
                return 0;
            case "apps":
                HelpText.PrintApps();
                return 0;
            case "release":
                HelpText.PrintReleaseList();
                return 0;
            case "config":
                HelpText.PrintConfig();
                return 0;
            default:
                Console.Error.WriteLine($"未知命令「{command}」。");
                HelpText.PrintRoot();
                return 2;
        }
    }
}
