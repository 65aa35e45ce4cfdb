/*
 * Holds logging settings as static fields shared across the process; they keep default values
 * until set, as XMLHelper.ReadXml does for the retention days.
 */
namespace AppCenter.Log
{
    public class Parameter
    {
        public enum LogLevelEnum
        {
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        }
        public static LogLevelEnum LogLevel;//日志等级
        public static string LogFilePath;//日志文件存储地址
        public static int LogFileExistDay;//日志文件保留天数
    }
}
