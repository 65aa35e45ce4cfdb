/*
 * A message window whose text the caller sets through SetContent, which writes the ContentText
 * element, before showing it.
 */
using System.Windows;

namespace AppCenter.PageCloudStorage
{
    /// <summary>
    /// 只有一个「确定」按钮的模态提示框。
    /// </summary>
    public partial class MsgBox : Window
    {
        public MsgBox()
        {
            InitializeComponent();
        }

        public void SetContent(string text)
        {
            ContentText.Text = text;
        }
    }
}
