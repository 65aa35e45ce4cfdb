/*
 * An exception that carries an integer exit code along with its message; the code is set only by
 * the constructor and can only be read afterwards.
 */
namespace AppCenter.Cli.Cli;

/// <summary>
/// CLI 内部错误。带退出码，避免业务分支直接操作 <c>Environment.Exit</c>。
/// </summary>
public sealed class CliException : Exception
{
    public int ExitCode { get; }

    public CliException(int exitCode, string message) : base(message)
    {
        ExitCode = exitCode;
    }
}
