/*
 * Holds the fixed usage text for the CLI and for each subcommand, and writes each one straight to
 * Console.Out with no arguments or formatting. Commands call the matching printer when --help is
 * present or the input is unusable. The printers return nothing, so choosing the exit code stays
 * with the caller. The texts are raw string literals, so the indentation before the closing quotes
 * is removed from every printed line.
 */
namespace AppCenter.Cli.Commands;

/// <summary>
/// 帮助文本。单独成类是为了让各命令的 <c>--help</c> 输出与根帮助共用一份真相。
/// </summary>
public static class HelpText
{
    /// <summary>
    /// The exit-code table here should stay in step with the codes passed to CliException; the
    /// shown commands use 2 for usage and configuration errors.
    /// </summary>
    public static void PrintRoot()
    {
        Console.Out.WriteLine("""
            appcenter —— AppCenter 发版 CLI

            用法：
              appcenter <命令> [选项]

            命令：
              upload              建/更新草稿版本并上传产物（主命令）
              apps                列出凭证可见的项目与应用
              release list        查询版本状态
              config init         生成 .appcenter.json 模板
              help                显示帮助

            全局选项：
              --project <slug>    项目 slug（也可写在 .appcenter.json）
              --api <url>         API 地址（默认 https://api.app.callaria.com）
              --config <path>     指定配置文件（默认从当前目录向上查找）
              --key-file <path>   从文件读取发布凭证（默认读环境变量 APPCENTER_API_KEY）
              --timeout <秒>      单次请求超时，默认 1800
              --insecure          允许 http / 自签证书（仅本地联调）
              --json              stdout 只输出 JSON
              --no-progress       关闭上传进度
              --verbose           打印请求细节（密钥已脱敏）
              --version           显示 CLI 版本

            环境变量：
              APPCENTER_API_KEY   发布凭证（**唯一推荐的密钥来源**）
              APPCENTER_API_URL   API 地址（低于 --api）

            退出码：
              0 成功   2 用法/配置错   3 鉴权失败
              4 业务拒绝   5 传输/校验失败   1 未预期异常

            示例：
              $env:APPCENTER_API_KEY = "<后台「发布凭证」页复制>"
              appcenter upload ./app-release.apk --app android --dry-run
              appcenter upload ./app-release.apk --app android --changelog-from-git
            """);
    }

    /// <summary>
    /// The stated precedence matches UploadCommand, where FirstNonEmpty prefers the command-line
    /// option over the configured value. The =range form is shown because changelog-from-git is a
    /// flag, so a separate next token would become the positional file instead.
    /// </summary>
    public static void PrintUpload()
    {
        Console.Out.WriteLine("""
            appcenter upload [<file>] [选项]

            一次调用完成「建/更新草稿版本 + 传产物」。**不含发布** ——
            对外可见仍需在管理后台「版本」页点「发布」。

            位置参数：
              <file>              产物文件；省略时取 --app 别名在配置里的 artifact

            选项：
              --app <别名>        配置里的应用别名，带出 platform / identifier
              --platform <平台>   Android / Windows / MacOS / IOS / Web
              --identifier <标识> Android 包名 / Windows 产品代号
              --version <版本名>  缺省：Android 取 APK；Windows 取文件版本资源
              --code <整数>       版本序号（仅 Android）
              --channel <渠道>    分发渠道，留空走默认渠道
              --min-os <版本>     最低系统版本
              --changelog <文本>  更新说明
              --changelog-file <路径>
              --changelog-from-git[=范围]
                                  从 git 生成（缺省「最近 tag..HEAD」）
              --dry-run           只校验不落库、不落盘
              --no-verify         跳过上传后的 SHA256 比对
              --no-progress       关闭进度
              --timeout <秒>      默认 1800
              --json              机器可读输出

            优先级：命令行 > 配置文件 > 产物内解析
            平台缺省按扩展名推断：.apk → Android，.exe/.msi → Windows
            """);
    }

    /// <summary>
    /// Short usage for listing apps visible to the credential; it documents only --project and
    /// --json.
    /// </summary>
    public static void PrintApps()
    {
        Console.Out.WriteLine("""
            appcenter apps [--project <slug>] [--json]

            列出凭证可见的应用（项目 / 平台 / 标识 / 名称）。
            首次接入时用它抄标识，避免手打错包名。
            """);
    }

    /// <summary>
    /// The default of 20 and the limit of 1..200 for --take mirror the checks in
    /// ReleaseListCommand.RunAsync, so change both together.
    /// </summary>
    public static void PrintReleaseList()
    {
        Console.Out.WriteLine("""
            appcenter release list [选项]

            选项：
              --app <别名>        配置里的应用别名
              --project <slug>    项目 slug
              --platform <平台>   与 --identifier 配合定位应用
              --identifier <标识>
              --status <状态>     Draft / Published / Withdrawn
              --version <版本名>  只看某一个版本
              --take <n>           默认 20，上限 200
              --json
            """);
    }

    /// <summary>
    /// Printed both for `config --help` and for any config call whose first positional is not init.
    /// </summary>
    public static void PrintConfig()
    {
        Console.Out.WriteLine("""
            appcenter config init [--force]

            在当前目录生成 .appcenter.json 模板。
            ⚠️ 该文件会被提交进仓库，**禁止**写入 apiKey / key / token 等字段
              （CLI 发现会直接报错退出）。
            """);
    }
}
