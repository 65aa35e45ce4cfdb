/*
 * Starts the program through the Visual Basic single-instance application base. The first launch
 * parses the command line, reports a start event, and runs a WPF Application with MainWindow on
 * this thread. Later launches are handed to the first process, which brings its window back to the
 * front. Static fields hold run-wide values that reporting and MainWindow read.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using CommandLine;
using Microsoft.VisualBasic.ApplicationServices;

namespace AppCenter
{
    /// <summary>
    /// 程序入口：同一时间只允许一个实例，第二次启动只把第一个实例的窗口拉到前台。
    /// 也保存 MainWindow 与 ReportManager 上报所用的全局字段。
    /// </summary>
    public class SingleInstanceApplication : WindowsFormsApplicationBase
    {
        /// <summary>本次运行的标识，随每条上报发出。</summary>
        public static string Guid = System.Guid.NewGuid().ToString();
        public static string Order = "";
        /// <summary>DataCallback 收到蝌蚪ID前保持为空，MainWindow 的查询循环以此为结束条件。</summary>
        public static string KeDouID = "";
        /// <summary>发现 desktop_worker 后置 1（云电脑）。</summary>
        public static int LocalType = 0;
        /// <summary>
        /// The first adapter that is up and is not loopback supplies the MAC as hex digits without
        /// separators; with no such adapter the value is empty.
        /// </summary>
        public static string Mac = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => n.GetPhysicalAddress().ToString())
            .FirstOrDefault() ?? "";

        private MainWindow window;

        [STAThread]
        public static void Main(string[] args)
        {
            new SingleInstanceApplication().Run(args);
        }

        public SingleInstanceApplication()
        {
            IsSingleInstance = true;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            CommandParser options = new CommandParser();
            // If parsing fails, WithParsed never runs and options stays the default-constructed
            // instance.
            Parser.Default.ParseArguments<CommandParser>(e.CommandLine).WithParsed(o => options = o);

            ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eStart), "");

            Application app = new Application();
            window = new MainWindow(options.ID, options.Autorun);
            app.Run(window);
            // app.Run returns only after the window closes; returning false then tells the base
            // class not to go on with its own startup.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs e)
        {
            // BeginInvoke runs this on the thread that owns the window; the window may be hidden
            // or minimized, so it is shown, restored and activated in that order.
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                window.Show();
                window.WindowState = WindowState.Normal;
                window.Activate();
            }));
        }
    }
}
