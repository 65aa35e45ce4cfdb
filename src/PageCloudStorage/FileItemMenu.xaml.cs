/*
 * A popup menu for a file item: it closes when it loses focus, and each button sets the closing
 * flag, closes the window, then runs the action the caller assigned to the matching field.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace AppCenter.PageCloudStorage
{
    /// <summary>
    /// FileItemMenu.xaml 的交互逻辑
    /// </summary>
    public partial class FileItemMenu : Window
    {
        //是否需要关闭
        private bool m_bClosing = false;

        // 下载
        public Action downHandler = null;

        // 改名
        public Action renameHandler = null;

        // 删除
        public Action deleteHandler = null;
        //构造
        public FileItemMenu()
        {
            InitializeComponent();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // The flag stops this handler from calling Close a second time when a button click has
            // already begun closing the window.
            if (!m_bClosing)
            {
                Close();
            }
        }

        // 下载 - down
        private void MenuButton_Down(object sender, RoutedEventArgs e)
        {
            m_bClosing = true;
            Close();
            // The action runs after the window has closed, and an unassigned handler is skipped.
            downHandler?.Invoke();
        }

        //重命名
        private void MenuButton_Rename(object sender, RoutedEventArgs e)
        {
            m_bClosing = true;
            Close();
            renameHandler?.Invoke();
        }

        //删除
        private void MenuButton_Delete(object sender, RoutedEventArgs e)
        {
            m_bClosing = true;
            Close();
            deleteHandler?.Invoke();
        }
    }
}
