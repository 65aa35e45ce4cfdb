/*
 * Main window of a tray application that connects to a native SDK, waits for a process named
 * desktop_worker to appear, and then asks the SDK for the user's KeDou ID. Startup runs in the
 * constructor: tray icon, log config, page state, an optional Explorer namespace registration when
 * running as administrator, SDK init with callback registration, and a background polling task.
 * The SDK answers through the static DataCallback, which writes the ID and order into static
 * SingleInstanceApplication fields; the polling loop stops once that ID is no longer empty. The
 * window's close button only hides the window, so only the tray "Exit" item ends the process.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Newtonsoft.Json;
using AppCenter;
using AppCenter.Log;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Windows.Interop;

namespace AppCenter
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Numbering starts at 0 and each later member is one more, so kReboot is 9.
        /// </summary>
        private enum StreamState
        {
            kCreated = 0,
            kDestroyed,
            kConnected,
            kDisConnected,
            kAuthSucess,
            kAuthFailed,
            kInitStream,
            kPlayVideoTimeout,
            kShutdown,
            kReboot,
        };

        public class CopyInfo
        {
            public CopyInfo()
            {
                // -1 means "no clipBoard field", because the deserializer leaves the default in
                // place when the JSON does not carry that key.
                clipBoard = -1;
            }
            public int clipBoard { get; set; }
        }

        /// <summary>
        /// Used for a first, shallow pass that reads only data.eventType; the generic
        /// BaseResponse&lt;T&gt; is then used to read the full payload once the event type is
        /// known.
        /// </summary>
        public class BaseResponse
        {
            public string id { get; set; }
            public string buinessLine { get; set; }
            public int clientTyp { get; set; }

            public EventType data { get; set; }
        }

        public class EventType
        {
            public int eventType { get; set; }
        }

        public class BaseResponse<T>
        {
            public string id { get; set; }
            public string buinessLine { get; set; }
            public int clientTyp { get; set; }
            public T data { get; set; }
        }

        public class UserInfo
        {
            public int eventType { get; set; }
            public string session { get; set; }
            public string kedou { get; set; }
            public string order { get; set; }
            public string netType { get; set; }
        }

        /// <summary>
        /// Serialized as {"type":"queryinfo"} and sent to the SDK to ask for the user info.
        /// </summary>
        public class Query
        {
            public string type { get; set; }
        }


        public delegate void on_stream_state(uint st, string data);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void on_data_notify(string data, uint len);

        [DllImport("sw_cpc_sdk_x64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern bool init_pc();

        [DllImport("sw_cpc_sdk_x64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void uninit_pc();

        [DllImport("sw_cpc_sdk_x64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void set_on_stream_states_pc(on_stream_state pCallBack);

        [DllImport("sw_cpc_sdk_x64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void set_on_data_notify_pc(on_data_notify pCallBack);

        [DllImport("sw_cpc_sdk_x64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern bool send_business_data_pc(string data, uint len, uint handle = 0);

        /// <summary>
        /// Kept in static fields so the delegates stay reachable for as long as the native side may
        /// call them; a collected delegate would leave the SDK holding a dead function pointer.
        /// </summary>
        private static on_stream_state p_stream_callback = new on_stream_state(StateCallback);
        private static on_data_notify p_data_callback = new on_data_notify(DataCallback);

        private static void StateCallback(uint st, string data)
        {

        }

        private static void DataCallback(string data, uint len)
        {

            // When trailing bytes follow the last JSON object, they are cut off after the last
            // '}'; for example "{"a":1}{"b"" becomes "{"a":1}". With no '}' at all, i ends at -1
            // and data becomes empty.
            if (data[data.Length - 1] != '}')
            {
                int i = data.Length - 1;
                for (; i >= 0 ; i--)
                {
                    if (data[i] == '}')
                    {
                        break;
                    }
                }
                data = data.Substring(0, i + 1);
            }
            // 临时处理一下这个粘包问题
            try
            {
                // Messages that carry a clipBoard value other than -1 are dropped here. Input that
                // does not parse, including an empty string, throws and is ignored, so it falls
                // through to the next step.
                if (JsonConvert.DeserializeObject<CopyInfo>(data).clipBoard != -1)
                {
                    return;
                }
            }
            catch (System.Exception ex)
            {
                
            }

            try
            {
                // The string that was marshalled from the native ANSI bytes is turned back into
                // GB2312 bytes, and those bytes are then decoded as UTF-8.
                byte[] buf = Encoding.GetEncoding("gb2312").GetBytes(data);
                data = new UTF8Encoding().GetString(buf);            

                BaseResponse baseResponse = JsonConvert.DeserializeObject<BaseResponse>(data);
                // Only event type 2 carries the user info; every other event is ignored after this
                // shallow parse.
                if (baseResponse.data.eventType != 2)
                {
                    return;
                }
                BaseResponse<UserInfo> user = JsonConvert.DeserializeObject<BaseResponse<UserInfo>>(data);
                // Setting a non-empty KeDouID here is what ends the queryinfo loop in the
                // constructor's background task, which runs on another thread.
                SingleInstanceApplication.KeDouID = user.data.kedou;
                SingleInstanceApplication.Order = user.data.order;
                AppCenter.Log.LogHelper.Info("DataCallback kedou:" + user.data.kedou);
            }
            catch (System.Exception ex)
            {
                AppCenter.Log.LogHelper.Info("DataCallback error:" + ex.ToString());
            }

        }

        /// <summary>
        /// Bound as the DataContext; the page index and the MaxSize/NormalSize flags set on it
        /// drive what the window shows.
        /// </summary>
        MainWindowData dataSource = new MainWindowData();

        private System.Windows.Forms.NotifyIcon trayIconDisk;
        public string KeDouId = "";
        private System.Timers.Timer Time;

        IniFiles INIHelper = new IniFiles();
        /// <summary>
        /// 是否自动启动悬浮窗
        /// </summary>
        private bool bAutoRun;
        /// <summary>
        /// 程序第一次由自启创建即最小化窗口，退出后不再最小化程序(为了不干扰电脑正常运行需要此BOOL)
        /// </summary>
        private static bool gAutoRunOnce = true;

        public MainWindow(string kedouid, bool isAutoRun)
        {
            this.bAutoRun = isAutoRun;
            this.KeDouId = kedouid;

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            InitializeComponent();

            InitialTrayIconDisk();

            Init_Log();

            this.DataContext = dataSource;

            dataSource.PageIndex = MainWindowData.PAGEINDEX.STORAGE;
            dataSource.MaxSize = true;
            dataSource.NormalSize = false;

            string strStartPath = System.Windows.Forms.Application.StartupPath;
            strStartPath += "\\TabConfig.ini";
            // Reads the Visibility/MyApp entry from TabConfig.ini next to the executable, falling
            // back to "Hidden" when the entry is absent.
            string strMyAppVisibility = INIHelper.Read("Visibility", "MyApp", "Hidden", strStartPath);
            dataSource.MyAppVisibility = strMyAppVisibility;

            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                // CreateShortIcon writes under HKEY_CLASSES_ROOT, so it only runs when the process
                // is in the Administrators role. Any exception is logged and startup continues.
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    CreateShortIcon();
                }
            }
            catch (Exception ex)
            {
                AppCenter.Log.LogHelper.Info("CreateShortIcon:" + ex.ToString());
            }

            try
            {
                // Init comes first, then both callbacks are registered, and only after that is the
                // background task started that sends requests whose answers arrive through
                // DataCallback.
                bool bret = init_pc();
                AppCenter.Log.LogHelper.Info("init_pc:" + bret.ToString());
                set_on_stream_states_pc(p_stream_callback);
                AppCenter.Log.LogHelper.Info("set_on_stream_states_pc");
                set_on_data_notify_pc(p_data_callback);
                AppCenter.Log.LogHelper.Info("set_on_data_notify_pc");

                // The surrounding try covers only the synchronous SDK calls and the scheduling of
                // this task; exceptions thrown inside the task are not handled by it.
                Task.Run(async () =>
                {
                    AppCenter.Log.LogHelper.Info("start check desktop_worker.exe");
                    bool bcpcstart = false;
                    // 检测desktop_worker.exe是否启动
                    while (!bcpcstart)
                    {
                        Process[] processes = Process.GetProcesses();
                        foreach (Process item in processes)
                        {
                            // The process name is compared case-insensitively, and the list is
                            // re-checked every 5 seconds until a match is found.
                            if (item.ProcessName.ToLower() == "desktop_worker")
                            {
                                bcpcstart = true;
                                SingleInstanceApplication.LocalType = 1;
                                break;
                            }
                        }
                        if (!bcpcstart)
                        {
                            await Task.Delay(5000);
                        }
                    }

                    AppCenter.Log.LogHelper.Info("desktop_worker.exe is working");

                    ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eLogin), "");

                    AppCenter.Log.LogHelper.Info("start queryinfo");
                    // 请求蝌蚪ID
                    int tryTime = 1;
                    // Resends the query every 5 seconds until DataCallback fills the ID. Tracing
                    // tryTime: after the first send it is 2, after the second it is 3, so the
                    // error report is sent exactly once, after the second unanswered try.
                    while (SingleInstanceApplication.KeDouID == "")
                    {
                        //根据type=queryinfo 查询蝌蚪ID和网络类型
                        Query query = new Query
                        {
                            type = "queryinfo"
                        };
                        string strData = JsonConvert.SerializeObject(query);
                        // The character count is passed as the length; for this ASCII-only JSON it
                        // equals the byte count.
                        send_business_data_pc(strData, Convert.ToUInt32(strData.Length));
                        AppCenter.Log.LogHelper.Info("queryinfo try time: " + tryTime.ToString());
                        tryTime++;
                        if (SingleInstanceApplication.KeDouID == "")
                        {
                            await Task.Delay(5000);
                        }
                        if (tryTime == 3)
                        {
                            ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eErr), "登录失败");
                        }
                    }
                });
            }
            catch (System.Exception ex)
            {
                AppCenter.Log.LogHelper.Info("cpc_sdk:" + ex.ToString());
            }

        }

        /// <summary>
        /// 初始化托盘图标菜单
        /// </summary>
        private void InitialTrayIconDisk()
        {
            // The tray icon uses the executable's own icon. Left-click and "Show" restore the
            // window, while "Exit" shuts the whole process down.
            trayIconDisk = new System.Windows.Forms.NotifyIcon();
            trayIconDisk.Text = "云应用";
            trayIconDisk.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            trayIconDisk.Visible = true;

            this.StateChanged += SysTray_StateChanged;
            trayIconDisk.MouseClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseClick);
            trayIconDisk.ContextMenu = new System.Windows.Forms.ContextMenu();
            System.Windows.Forms.MenuItem ShowItem = new System.Windows.Forms.MenuItem("显示");
            System.Windows.Forms.MenuItem ExitItem = new System.Windows.Forms.MenuItem("退出");
            trayIconDisk.ContextMenu.MenuItems.Add(ShowItem);
            trayIconDisk.ContextMenu.MenuItems.Add(ExitItem);
            ShowItem.Click += new EventHandler(ShowItem_Click);
            ExitItem.Click += new EventHandler(ExitItem_Click);
        }

        private void CreateShortIcon()
        {
            RegistryKey rsg;
            Guid Id;
            string strItem;
            string str;

            // 根据注册表中是否存在guid,存在则不创建新的GUID 读取GUID
            strItem = @"Software\VelvaRia\CloudDisk";
            // A GUID stored under this HKCU key is reused across runs, so every run writes to the
            // same CLSID instead of adding a new one each time.
            rsg = Registry.CurrentUser.CreateSubKey(strItem);
            if (rsg.GetValue("guid") == null)
            {
                // 第一次创建，新建GUID
                Id = Guid.NewGuid();
                // SetValue stores the Guid as its string form, which the Guid(string) constructor
                // in the else branch parses back.
                rsg.SetValue("guid", Id);
                AppCenter.Log.LogHelper.Info("CreateShortIcon: No Software\\VelvaRia\\CloudDisk");
            }
            else
            {
                Id = new Guid(rsg.GetValue("guid").ToString());
                AppCenter.Log.LogHelper.Info("CreateShortIcon: Have Software\\VelvaRia\\CloudDisk");
            }

            // 将图标写入资源管理器
            rsg.Close();
            // The "B" format wraps the GUID in braces, the form Explorer expects for namespace and
            // CLSID key names. This key adds the entry under My Computer for the current user.
            strItem = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MyComputer\NameSpace\" + Id.ToString("B");
            rsg = Registry.CurrentUser.CreateSubKey(strItem);
            rsg.SetValue("", "星河云盘");
            AppCenter.Log.LogHelper.Info("CreateShortIcon: CreateSubKey " + strItem);

            // 配置图标相关信息
            rsg.Close();
            // The display name and tooltip values set on the CLSID are what Explorer shows for the
            // namespace entry.
            strItem = @"CLSID\" + Id.ToString("B");
            rsg = Registry.ClassesRoot.CreateSubKey(strItem);
            rsg.SetValue("", "星河云盘");
            rsg.SetValue("InfoTip", "双击运行星河云盘");
            rsg.SetValue("LocalizedString", "星河云盘");
            rsg.SetValue("System.ItemAuthors", "双击运行星河云盘");
            rsg.SetValue("TileInfo", "prop:System.ItemAuthors");

            rsg.Close();
            strItem = @"CLSID\" + Id.ToString("B") + @"\DefaultIcon";
            rsg = Registry.ClassesRoot.CreateSubKey(strItem);
            // The icon file is expected to sit in the same directory as the running executable.
            str = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\icloud.ico";
            rsg.SetValue("", str);
            AppCenter.Log.LogHelper.Info("CreateShortIcon: DefaultIcon " + str);

            rsg.Close();
            strItem = @"CLSID\" + Id.ToString("B") + @"\Shell\Open\Command";
            rsg = Registry.ClassesRoot.CreateSubKey(strItem);
            // The executable path is quoted so that paths containing spaces still launch when the
            // entry is opened.
            rsg.SetValue("", "\"" + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName + "\"");
            AppCenter.Log.LogHelper.Info("CreateShortIcon: Command " + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            rsg.Close();
            AppCenter.Log.LogHelper.Info("CreateShortIcon: Command rsg.Close()");
        }

        private void SysTray_StateChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 窗口Activated Event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnActivated(EventArgs e)
        {
            // On the first activation only, an auto-started instance hides itself into the tray.
            // Every later activation passes straight to the base class.
            if (gAutoRunOnce)
            {
                gAutoRunOnce = false;

                if (bAutoRun)//当程序是被自动拉起的，且未手动操作置顶动作前，进行最小化
                {
                    this.Hide();
                }
            }

            base.OnActivated(e);
        }

        private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            //单击左键显示窗口
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // The window is shown, brought to the front and returned from minimized to normal
                // state.
                Application.Current.MainWindow.Show();
                this.Activate();
                this.WindowState = System.Windows.WindowState.Normal;
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
        }

        private void ShowItem_Click(object sender, EventArgs e)
        {
            Application.Current.MainWindow.Show();
            this.Activate();
            this.WindowState = System.Windows.WindowState.Normal;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        private void ExitItem_Click(object sender, EventArgs e)
        {

            // Close runs OnClosed, which closes every other window. The tray icon is disposed
            // next, so it does not stay in the notification area.
            this.Close();
            trayIconDisk.Dispose();

            try
            {
                // A failure in the native uninit is only logged, so the exit still goes ahead.
                uninit_pc();
            }
            catch (System.Exception ex)
            {
                AppCenter.Log.LogHelper.Info("cpc_sdk:" + ex.ToString());
            }

            // 退出主程序会把其他悬浮窗口的线程也退出
            Environment.Exit(0);
        }

        /// <summary>
        /// 窗口关闭后关闭其他窗口
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // Closes every other open window of the application when this one closes.
            foreach (Window window in Application.Current.Windows)
            {
                if (window != this)
                {
                    window.Close();
                }
            }

            base.OnClosed(e);
        }

        public void ToStorePage()
        {
            dataSource.PageIndex = MainWindowData.PAGEINDEX.STORE;
        }

        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ShowMyApp(object sender, RoutedEventArgs e)
        {
            dataSource.PageIndex = MainWindowData.PAGEINDEX.MYAPP;
        }

        private void ShowStorage(object sender, RoutedEventArgs e)
        {
            dataSource.PageIndex = MainWindowData.PAGEINDEX.STORAGE;
        }

        private void ShowStore(object sender, RoutedEventArgs e)
        {
            dataSource.PageIndex = MainWindowData.PAGEINDEX.STORE;
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            // The window's close button only hides it, so the app keeps running in the tray.
            this.Hide();
        }

        private void Max(object sender, RoutedEventArgs e)
        {
            // MaxSize and NormalSize are always set as opposites: while maximized, MaxSize is
            // false and NormalSize is true.
            this.WindowState = System.Windows.WindowState.Maximized;

            dataSource.MaxSize = false;
            dataSource.NormalSize = true;
        }

        private void Restore(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Normal;

            dataSource.MaxSize = true;
            dataSource.NormalSize = false;
        }

        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// async void, so callers return before the request finishes and no exception reaches them.
        /// Failures at each step are logged and end the method without changing KeDouId.
        /// </summary>
        private async void GetKeDou()
        {

            AppCenter.Log.LogHelper.Info("请求KedouId");

            // GETs the local HTTP service on port 10101 with qtype=7.
            string uri = "http://localhost:10101/v1/api/icafe?qtype=7";

            AppCenter.Log.LogHelper.Info(uri);

            //create a http client
            using HttpClient httpClient = new HttpClient();
            //http response
            HttpResponseMessage response = new HttpResponseMessage();
            try
            {
                //make the response
                response = await httpClient.GetAsync(uri);
            }
            catch (HttpRequestException ex)
            {
                AppCenter.Log.LogHelper.Info("GetKeDou HttpRequestException error:" + ex.Message);
                return;
            }
            catch (System.Exception ex)
            {
                AppCenter.Log.LogHelper.Info("AddGame_click Http error" + ex.Message);
                return;
            }

            //返回的信息
            string restStr = await response.Content.ReadAsStringAsync();
            response.Dispose();
            AppCenter.Log.LogHelper.Info("返回信息:" + restStr);

            JObject ro;
            try
            {
                ro = JObject.Parse(restStr);
            }
            catch (JsonReaderException ex)
            {
                AppCenter.Log.LogHelper.Info("JsonReaderExceprion error:" + ex.Message);
                return;
            }

            JToken st = ro[@"status"];
            if (st != null)
            {
                // The status is compared as a string, so a numeric 0 passes as well. For example,
                // {"status":0,"results":{"id":" abc "}} gives KeDouId "abc".
                string strS = ro.GetValue("status").ToString();
                if (strS != "0")
                {
                    AppCenter.Log.LogHelper.Info("蝌蚪ID 获取失败");
                    return;
                }

                JToken rs = ro[@"results"];
                if (rs != null)
                {
                    JToken dp = rs[@"id"];
                    if (dp != null)
                    {
                        // This writes the instance field KeDouId, not
                        // SingleInstanceApplication.KeDouID, and then reports a login.
                        KeDouId = dp.ToString();
                        KeDouId = KeDouId.Trim();
                        AppCenter.Log.LogHelper.Info("请求成功 Kedou:" + KeDouId);

                        ReportManager.Instance.ReportData(Convert.ToInt32(ReportManager.ReportType.eLogin), "");
                    }
                }
            }
        }


        /**
        * <summary>
        * 对字符串使用AES算法解密。
        * </summary>
        *
        * <param name="str">需要解密的字符串。</param>
        * <param name="key">密钥，长度必须为128bit。</param>
        * <returns>解密后的字符串。</returns>
        */
        public static string AesDecrypt(string str, string key)
        {
            // Null or empty input returns null without any decryption. Otherwise the input must be
            // valid Base64, or FromBase64String throws.
            if (string.IsNullOrEmpty(str)) return null;
            Byte[] toEncryptArray = Convert.FromBase64String(str);

            // The UTF-8 bytes of key must be 16, 24 or 32 bytes long, or assigning Key throws. ECB
            // mode uses no IV, so none is set.
            RijndaelManaged rm = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rm.CreateDecryptor();
            // TransformFinalBlock removes the PKCS7 padding; wrong key or corrupt data makes it
            // throw.
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            String value = Encoding.UTF8.GetString(resultArray);
            AppCenter.Log.LogHelper.Info("KedouId Len" + Convert.ToString(value.Length));
            return value;
        }

        /// <summary>
        /// 蝌蚪ID再次请求
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void RepeatHttpConnect(object source, ElapsedEventArgs e)
        {
            // Runs on each timer tick. Because GetKeDou returns before its request completes, a
            // slow response can overlap with the next tick's request.
            if (this.KeDouId == "")
            {
                // 蝌蚪为空，表示安装之后断网的情况下，没有获取到蝌蚪，需要再次获取
                AppCenter.Log.LogHelper.Info(string.Format("重新请求蝌蚪ID"));
                GetKeDou();
            }
            else
            {
                // 已获取蝌蚪，定时器停止
                AppCenter.Log.LogHelper.Info(string.Format("关闭主窗口定时器，取消重连机制"));
                // The timer is stopped once an ID is held, so no further ticks fire.
                Time.Stop();
            }
        }

        private void Init_Log()
        {
            // Loads the log configuration from XML before anything else logs.
            AppCenter.Log.XMLHelper.ReadXml();
        }

        private void AppMainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the size flags in step when the state changes by other means than the Max and
            // Restore buttons. A minimized state leaves both flags unchanged.
            if (this.WindowState == WindowState.Maximized)
            {
                dataSource.MaxSize = false;
                dataSource.NormalSize = true;
            }
            else if (this.WindowState == WindowState.Normal)
            {
                dataSource.MaxSize = true;
                dataSource.NormalSize = false;
            }
        }
    }
}
