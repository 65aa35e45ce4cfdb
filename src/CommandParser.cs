/*
 * Holds the two command-line options, a string ID and an autorun flag, which the CommandLine
 * parser fills through the attributes on each property.
 */
namespace AppCenter
{
    public class CommandParser
    {
        /// <summary>
        /// 蝌蚪ID
        /// </summary>
        [CommandLine.Option("id", Required = false, MetaValue = "STRING", HelpText = "蝌蚪ID")]
        public string ID { get; set; }
        /// <summary>
        /// 自动启动
        /// </summary>
        [CommandLine.Option("autorun", Required = false, MetaValue = "BOOL", HelpText = "自动启动")]
        public bool Autorun { get; set; }
    }
}
