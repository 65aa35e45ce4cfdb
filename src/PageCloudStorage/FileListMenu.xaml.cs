/*
 * Shows a small popup window with upload and new-folder choices; the owner sets uploadHandler and
 * createHandler before showing it. Losing activation closes it, and each button closes it first
 * and then runs its handler if one is set.
 */
using System;
using System.Windows;

namespace AppCenter.PageCloudStorage
{
    /// <summary>
    /// 文件列表空白处的右键菜单，与 FileItemMenu 同样在失去焦点时关闭。
    /// </summary>
    public partial class FileListMenu : Window
    {
        //是否需要关闭
        private bool m_bClosing = false;

        // 上传
        public Action uploadHandler = null;

        // 新建文件夹
        public Action createHandler = null;

        public FileListMenu()
        {
            InitializeComponent();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (!m_bClosing)
            {
                Close();
            }
        }

        private void MenuButton_Upload(object sender, RoutedEventArgs e)
        {
            // Set first so that Window_Deactivated, if it is raised while this window closes,
            // skips its own Close call.
            m_bClosing = true;
            Close();
            uploadHandler?.Invoke();
        }

        private void MenuButton_Create(object sender, RoutedEventArgs e)
        {
            m_bClosing = true;
            Close();
            createHandler?.Invoke();
        }
    }
}
