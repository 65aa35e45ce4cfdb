/*
 * Turns a raw argument list into named options, option presence and positional values in one
 * left-to-right pass, and commands then query the result with Has, Get, RequireValue, GetInt and
 * IsSwitch. Option names match case-insensitively, and a repeated option keeps its last value. The
 * caller's flag set decides whether a bare --name may take the next token as its value.
 */
namespace AppCenter.Cli.Cli;

/// <summary>
/// 极简参数解析。只支持 <c>--name value</c> 和 <c>--flag</c>，以及第一个位置参数（产物路径）。
///
/// 为什么不用 System.CommandLine：preview 阶段依赖越少越安全，
/// 且本 CLI 的参数形态固定、无需补全与国际化，手写解析足够。
/// </summary>
public sealed class CommandArgs
{
    private readonly Dictionary<string, string?> _values = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _present = new(StringComparer.OrdinalIgnoreCase);

    public List<string> Positionals { get; } = new();

    /// <summary>
    /// <paramref name="flags"/> 是**布尔开关**的名单。
    /// 这是必要的：否则 <c>--json upload x.apk</c> 会把 <c>upload</c> 吃掉当成 <c>--json</c> 的值。
    /// </summary>
    public static CommandArgs Parse(IReadOnlyList<string> args, IReadOnlySet<string> flags)
    {
        var result = new CommandArgs();

        for (var i = 0; i < args.Count; i++)
        {
            var token = args[i];
            // A lone "--" ends option parsing, and every later token goes into Positionals
            // unchanged.
            if (token == "--")
            {
                // 之后的一切都当作字面值，便于处理以 "-" 开头的文件名。
                for (var j = i + 1; j < args.Count; j++)
                {
                    result.Positionals.Add(args[j]);
                }

                break;
            }

            // A token counts as an option only if something follows the two dashes; single-dash
            // tokens other than -h and -? fall through to Positionals.
            if (token.StartsWith("--", StringComparison.Ordinal) && token.Length > 2)
            {
                var body = token[2..];
                string? value = null;

                // The split happens at the first '=' only, so --changelog-from-git=v1..HEAD gets
                // the value v1..HEAD. This form works even for names in the flag set, which is how
                // IsSwitch tells a bare switch from one given a value.
                var equals = body.IndexOf('=');
                if (equals >= 0)
                {
                    value = body[(equals + 1)..];
                    body = body[..equals];
                }
                else if (!flags.Contains(body)
                         && i + 1 < args.Count
                         && !args[i + 1].StartsWith("--", StringComparison.Ordinal))
                {
                    // This consumes the next token and moves i past it. A following token that
                    // starts with "--" is left alone, so in --version --json both stay options and
                    // version's value is null.
                    value = args[++i];
                }

                result._values[body] = value;
                // Presence is tracked separately because a flag or valueless option stores null,
                // which Get cannot tell apart from an absent option.
                result._present.Add(body);
                continue;
            }

            if (token is "-h" or "-?")
            {
                result._values["help"] = null;
                result._present.Add("help");
                continue;
            }

            result.Positionals.Add(token);
        }

        return result;
    }

    public bool Has(string name) => _present.Contains(name);

    public string? Get(string name) => _values.TryGetValue(name, out var value) ? value : null;

    public string RequireValue(string name)
    {
        var value = Get(name);
        // Null, empty and whitespace values all count as missing, including a name given bare with
        // no value, and each ends with exit code 2.
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new CliException(2, $"参数 --{name} 需要一个值。");
        }

        return value.Trim();
    }

    public int? GetInt(string name, int? defaultValue = null)
    {
        var raw = Get(name);
        if (string.IsNullOrWhiteSpace(raw))
        {
            return defaultValue;
        }

        // Text such as "12abc", or a number outside the Int32 range, raises exit code 2 instead of
        // falling back to the default.
        if (!int.TryParse(raw, out var value))
        {
            throw new CliException(2, $"参数 --{name} 必须是整数，当前值：{raw}。");
        }

        return value;
    }

    /// <summary>是开关而非带值参数。用于区分 <c>--changelog-from-git</c>（开关）和 <c>--changelog</c>。</summary>
    public bool IsSwitch(string name) => Has(name) && string.IsNullOrWhiteSpace(Get(name));
}
