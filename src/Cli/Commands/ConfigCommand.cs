/*
 * Handles `config init`. It parses the arguments and writes a fixed JSON template to
 * .appcenter.json in the working directory. It then reports the written path, either as a JSON
 * object or as two human-readable lines. An existing file is replaced only when --force is given.
 */
using AppCenter.Cli.Cli;
using AppCenter.Cli.Configuration;
using AppCenter.Cli.Output;

namespace AppCenter.Cli.Commands;

/// <summary>
/// <c>appcenter config init</c> —— 在当前目录生成 <c>.appcenter.json</c> 骨架。
/// 只产出模板，**不写任何密钥**；用户需要自己把 <c>identifier</c> / <c>artifact</c> 换成真实值。
/// </summary>
public sealed class ConfigCommand
{
    /// <summary>
    /// Listed switches never swallow the next token, so `config --force init` still sees init as
    /// the first positional.
    /// </summary>
    private static readonly HashSet<string> Flags = new(StringComparer.OrdinalIgnoreCase)
    {
        "json", "verbose", "no-progress", "help", "insecure", "force",
    };

    private const string Template = """
        {
          "apiUrl": "https://api.app.callaria.com",
          "project": "<项目 slug，例如 smart-travel>",
          "apps": {
            "android": {
              "platform": "Android",
              "identifier": "<Android 包名，例如 com.example.app>",
              "artifact": "<产物路径或 glob，例如 app/build/outputs/apk/release/*.apk>"
            }
          }
        }

        """;

    public Task<int> RunAsync(IReadOnlyList<string> args, CancellationToken cancellationToken)
    {
        var parsed = CommandArgs.Parse(args, Flags);
        if (parsed.Has("help") || parsed.Positionals.Count == 0 || parsed.Positionals[0] != "init")
        {
            HelpText.PrintConfig();
            // An explicit help request exits 0. A missing or different subcommand, such as `config
            // foo`, prints the same help but exits 2.
            return Task.FromResult(parsed.Has("help") ? 0 : 2);
        }

        var path = Path.Combine(Environment.CurrentDirectory, ".appcenter.json");
        // Without --force an existing file is left untouched, and the CliException carries exit
        // code 2.
        if (File.Exists(path) && !parsed.Has("force"))
        {
            throw new CliException(2, $"{path} 已存在。确认要覆盖请加 --force。");
        }

        // WriteAllText creates the file, or fully replaces it, with exactly the template text.
        File.WriteAllText(path, Template);

        if (parsed.Has("json"))
        {
            Console.Out.WriteLine(JsonOutput.Serialize(new { success = true, command = "config init", path }));
        }
        else
        {
            Console.Out.WriteLine($"✔ 已生成 {path}");
            Console.Out.WriteLine("  下一步：填 project / identifier，并把凭证放进环境变量 APPCENTER_API_KEY");
        }

        return Task.FromResult(0);
    }
}
