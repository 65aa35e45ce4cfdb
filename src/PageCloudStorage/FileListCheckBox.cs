using System.Windows.Controls;

namespace AppCenter.PageCloudStorage
{
    /// <summary>
    /// 列表表头的全选框；SelectAll* 处理函数按这个类型取发送者。
    /// </summary>
    public class FileListCheckBox : CheckBox
    {
    }
}
